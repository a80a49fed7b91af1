/*
 * Works out the room-plan charge for one registration or reservation and hands every figure back
 * through ref parameters. It first reads company settings from FO_CONTROL, FO_CONT and
 * MST_COMPANY. It then loads the booking row and per-child plan rates from the check-in or
 * reservation tables. These rates can be replaced by stored day rates and then by weekend tariffs.
 * When the booking currency is not the base currency, the foreign figures are converted at the
 * currency master's rate and rounded. The result is discounted, adjusted for children according to
 * Plan_Compute_Type, and optionally multiplied by the chargeable days.
 */
using System;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Data;

namespace WinTariffPosting
{
    public partial class clsCreatePlanPost
    {
        /// <summary>
        /// Reads the booking C_REG_NO from FO_RESERVE when bCreateForReservation is true and from
        /// FO_CHECKIN otherwise. When K_Ind is 1, only the single guest K_Sno is priced. c_Ac_Dt
        /// picks the stored-rate and weekend-tariff date, and C_CHR_DAYS multiplies the total for
        /// some tariff charge types. RET_PLAN_AMT and RET_PLAN_AMT_FORN receive the final totals.
        /// The child outputs are per-child rates, not multiplied by counts. RET_PLAN_AMT_ADULT is
        /// the single-adult rate before discount, pax and days.
        /// </summary>
        public void prcCalculatePlanAmt(long C_REG_NO, ref double RET_PLAN_AMT, 
            ref double RET_PLAN_AMT_FORN, int C_CHR_DAYS, ref double RET_PLAN_DISC_AMT, 
            ref double RET_PLAN_CHILD_AMT, ref double RET_PLAN_CHILD_AMT_FORN, 
            ref double RET_PLAN_CHILD2_AMT, ref double RET_PLAN_CHILD2_AMT_FORN, 
            ref double RET_PLAN_CHILD3_AMT, ref double RET_PLAN_CHILD3_AMT_FORN, 
            ref double RET_PLAN_AMT_ADULT, ref string c_Ac_Dt, 
            bool bCreateForReservation, int K_Ind, string K_Sno)
        {
            ///Declare and Define Variables
            string sSql = "", DepMonth;
            Int64 RESERVE_NO = 0, REG_NO = 0;
            string DefTar_Chrg_Ind = "";
            string Dep_Dt = "", Res_Dep_Dt = string.Empty;
            string Plan_Id = "", Curr_Id = "";
            double dbl_Plan_Amt = 0, Temp_Plan_Amt_Forn = 0, dPlanAmt = 0, dPlanAmtForn = 0, PLAN_DISC_AMT = 0, dChrDisc = 0;
            double P_C = 0, P_C_F = 0, P_C2 = 0, P_C2_F = 0, P_C3 = 0, P_C3_F = 0;

            int A3_3 = 0, A3_2 = 0;
            int Ext_Chg_Edit_Ind = 0, Plan_Typ = 0, Rm_Ch = 0;
            double cur_rte = 0, PLAN_DISCOUNT_PER = 0, Temp_Plan_Amt_Child2 = 0, Temp_Plan_Amt_Child2_Forn = 0, Temp_Plan_Amt_Child3 = 0, Temp_Plan_Amt_Child3_Forn = 0;
            string sRd_Off_Ind = "";
            int dbChild1 = 0, dbChild2 = 0, dbChild3 = 0;
            double dTemp1 = 0, dTemp2 = 0;
            string str_room_typ = "", str_rate_typ = "", Guest_Type_Id = "", wkend_room_typ = "", upgrade_room_typ = "";
            int Z6_Ind = 0, Tariff_Edit_Ind = 0;
            string[] sSplitDt; string wkend_ty_dt = "", rate_type = ""; bool wkend_rmrates_ind = false;
            int F6_Ind = 0, Q19_Ind = 0;
            string v_cur_dt = "", v_cur_tm = "", v_cur_dttm = "";

            string s_As_On_Dt = "";

            Common clsComm = new Common();
            clsTaxCalc clsTC = new clsTaxCalc();
            clsFormat clsFT = new clsFormat();
            clsTC.COMPANY_ID = Company_Id.Trim();

            // ISNULL is used when Db_Type is "1" and NVL otherwise; every settings query below
            // wraps its columns in this function so that missing values come back as 0 or ''.
            string Mach_Nm = "ISNULL";
            if (Db_Type != "1") { Mach_Nm = "NVL"; }

            string str_sql = "";
            // Company-level switches; Plan_Compute_Type selects the child computation branch
            // further down, and Def_Tariff_Chrg_ID decides whether the total is multiplied by
            // C_CHR_DAYS.
            str_sql = "Select " + Mach_Nm + "(Forn_Round_Off_Ind,0) AS Forn_Round_Off_Ind, " + Mach_Nm + "(Def_Tariff_Chrg_ID,'') AS Def_Tariff_Chrg_ID,  CONVERT(varchar,Cur_Dt,103) AS Cur_Dt, " + Mach_Nm + "(Grace_Tm_Min,0) AS Grace_Tm_Min, " + Mach_Nm + "(Plan_Compute_Type,0) AS Plan_Compute_Type, " + Mach_Nm + "(Rate_Cat_Appl_Ind,0) AS Rate_Cat_Appl_Ind, " + Mach_Nm + "(PLAN_APPL_IND,0) AS PLAN_APPL_IND, " + Mach_Nm + "(D12_IND,0) AS D12_IND, " + Mach_Nm + "(Z6_Ind,0) AS Z6_Ind, " + Mach_Nm + "(EXT_CHRG_EDIT_IND,0) As EXT_CHRG_EDIT_IND, " + Mach_Nm + "(n12_ind,0) AS n12_ind, " + Mach_Nm + "(k12_Ind,0) AS k12_Ind," + Mach_Nm + "(F8_Id,'') AS F8_Id, " + Mach_Nm + "(G8_Id,'') AS G8_Id," + Mach_Nm + "(H8_Id,'') AS H8_Id," + Mach_Nm + "(x17_ind,0) AS x17_ind, " + Mach_Nm + "(B18_Ind,0) AS B18_Ind," + Mach_Nm + "(PRINT_TARIFF_DISC,0) AS PRINT_TARIFF_DISC," + Mach_Nm + "(Tariff_Edit_Ind,0) as Tariff_Edit_Ind,  " + Mach_Nm + "(F6_Ind,0) as F6_Ind, " + Mach_Nm + "(Q19_Ind,0) as Q19_Ind From FO_CONTROL Where Company_Id = '" + Company_Id.Trim() + "'";
            DataTable dt_USD_CHKIN_DET = objConn.GetDT(Db_Type, str_sql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
            // If no control row exists, every indicator keeps its zero default and DefTar_Chrg_Ind
            // stays empty, so the default child branch runs and no day multiplication happens.
            if (dt_USD_CHKIN_DET != null && dt_USD_CHKIN_DET.Rows.Count > 0)
            {
                Dep_Dt = dt_USD_CHKIN_DET.Rows[0]["Cur_Dt"].ToString().Trim();
                Z6_Ind = System.Convert.ToInt32(dt_USD_CHKIN_DET.Rows[0]["Z6_Ind"].ToString().Trim());
                Ext_Chg_Edit_Ind = System.Convert.ToInt32(dt_USD_CHKIN_DET.Rows[0]["EXT_CHRG_EDIT_IND"].ToString().Trim());
                sRd_Off_Ind = dt_USD_CHKIN_DET.Rows[0]["Forn_Round_Off_Ind"].ToString().Trim();
                DefTar_Chrg_Ind = dt_USD_CHKIN_DET.Rows[0]["Def_Tariff_Chrg_Id"].ToString().Trim();
                Plan_Typ = System.Convert.ToInt32(dt_USD_CHKIN_DET.Rows[0]["Plan_Compute_Type"].ToString().Trim());
                Tariff_Edit_Ind = System.Convert.ToInt32(dt_USD_CHKIN_DET.Rows[0]["Tariff_Edit_Ind"].ToString().Trim());
                F6_Ind = System.Convert.ToInt32(dt_USD_CHKIN_DET.Rows[0]["F6_Ind"].ToString().Trim());
                Q19_Ind = System.Convert.ToInt32(dt_USD_CHKIN_DET.Rows[0]["Q19_Ind"].ToString().Trim());
            }

            sSql = "SELECT " + Mach_Nm + "(B3_IND,0) AS B3_IND," + Mach_Nm + "(L1_IND,0) AS L1_IND, " + Mach_Nm + "(D2_IND,0) AS D2_IND, " + Mach_Nm + "(R3_IND,0) AS R3_IND," + Mach_Nm + "(C3_IND,0) AS C3_IND," + Mach_Nm + "(M10_IND,0) AS M10_IND, " + Mach_Nm + "(D11_IND,0) AS D11_IND," + Mach_Nm + "(R11_IND,0) AS R11_IND," + Mach_Nm + "(C15_IND,0) AS C15_IND, " + Mach_Nm + "(CC15_PER,0) AS CC15_PER," + Mach_Nm + "(S14_IND,0) AS S14_IND," + Mach_Nm + "(A14_IND,0) AS A14_IND, " + Mach_Nm + "(QQ_IND,0) AS QQ_IND," + Mach_Nm + "(Y3_IND,0) AS Y3_IND,";
            clsCreateTariff cTrf = new clsCreateTariff();
            cTrf.DB_TYPE = Db_Type;
            // A non-blank offset makes the current date and time come from SYSDATETIMEOFFSET
            // shifted to that offset instead of GETDATE.
            string strOffset = cTrf.fnGetOffSetSetting(objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, Company_Id.Trim());
            // Style 103 gives dd/mm/yyyy, style 101 gives mm/dd/yyyy and style 114 gives
            // hh:mi:ss:mmm; SUBSTRING from 0 for 6 keeps the first five characters, i.e. hh:mi.
            if (strOffset.Trim() == "")
                sSql += " CONVERT(VARCHAR,GETDATE(),103) AS CURDT,SUBSTRING(CONVERT(VARCHAR,GETDATE(),114),0,6) AS CURTM, CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),114) AS CURDTTM";
            else
                sSql += " CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + strOffset.Trim() + "')),103) AS CURDT,SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + strOffset.Trim() + "')),114),0,6) AS CURTM, "
                      + " CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + strOffset.Trim() + "')),101) + ' ' + LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + strOffset.Trim() + "')),114),12) AS CURDTTM";

            sSql += " FROM FO_CONT WHERE COMPANY_ID = '" + Company_Id.Trim() + "'";


            DataTable dt_USD_FO_COND = objConn.GetDT(Db_Type, sSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
            if (dt_USD_FO_COND != null && dt_USD_FO_COND.Rows.Count > 0)
            {
                // Y3_Ind and Base_Currency_Id below are not locals, so these assignments change
                // state held by the class instance.
                Y3_Ind = System.Convert.ToInt32(dt_USD_FO_COND.Rows[0]["Y3_IND"].ToString().Trim());
                v_cur_dt = dt_USD_FO_COND.Rows[0]["CURDT"].ToString().Trim();
                v_cur_tm = dt_USD_FO_COND.Rows[0]["CURTM"].ToString().Trim();
                v_cur_dttm = dt_USD_FO_COND.Rows[0]["CURDTTM"].ToString().Trim();
            }


            sSql = "SELECT ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_COMPANY WHERE COMPANY_ID = '" + Company_Id.Trim() + "'";
            DataTable dt_Base = objConn.GetDT(Db_Type, sSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
            if (dt_Base != null && dt_Base.Rows.Count > 0)
            {
                // Base_Currency_Id is what the later currency checks compare Curr_Id against to
                // decide between the base-currency and foreign-currency paths.
                Base_Currency_Id = dt_Base.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                Rm_Ch = System.Convert.ToInt32(dt_Base.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
            }

            // The same number is used as Reg_No for check-ins and as Reserve_No or R_No for
            // reservations and child-rate rows.
            RESERVE_NO = C_REG_NO;
            if (!bCreateForReservation)
            {
                if (K_Ind == 1)
                {
                    // A serial containing 'G' keeps only the text after the first 'G'; for example
                    // "G12" splits into "" and "12", so K_Sno becomes "12".
                    if (K_Sno != "")
                    {
                        string cS = K_Sno;
                        char[] cs = { 'G' };
                        string[] sTmpSno = cS.Split(cs);
                        if (sTmpSno.Length > 1) K_Sno = sTmpSno[1].Trim();
                    }
                    long lSno;
                    // A serial that still is not a whole number becomes "0", so the query asks for
                    // guest serial 0 instead of failing on bad SQL.
                    if (!long.TryParse(K_Sno, out lSno)) K_Sno = "0";
                    // The single-guest query fixes Pax at 1 and returns zero discounts, child
                    // counts and A3 values, so the discount and child logic below have no effect
                    // for it; the plan amount comes from the guest detail row.
                    sSql = "Select convert(varchar,A.departure_dt,101) as 'DepDt',B.P_Id as Plan_Id, 1 as Pax, B.P_A as Plan_Amt, A.Guest_Ty_Id, A.Currency_Id, 0 as Plan_Disc_Per, 0 as Plan_Disc_Amt, 0 as Plan_Amt_Forn, 0 as child, 0 as Pl_C, A.Room_Ty_Id,A.upgrade_room_ty_id,A.Rate_Ty_Id, 0 as Ch_2,0 as Ch_3,0 as A3_3,0 as A3_2, 0 as pl_c_f From FO_CHECKIN A Inner Join FO_CHECKIN_DET B On A.Company_Id = B.Company_Id and A.Reg_No = B.Reg_No Where A.Company_Id = '" + Company_Id.Trim() + "' and A.Reg_No = " + RESERVE_NO + " and b.Guest_Sno = " + K_Sno;
                }
                else
                    sSql = "Select convert(varchar,departure_dt,101) as 'DepDt',Plan_Id, Pax, Plan_Amt, Guest_Ty_Id, Currency_Id, Plan_Disc_Per, Plan_Disc_Amt, Plan_Amt_Forn, child, Pl_C, Room_Ty_Id,upgrade_room_ty_id,Rate_Ty_Id, Ch_2, Ch_3, A3_3, A3_2, pl_c_f From FO_CHECKIN Where Company_Id = '" + Company_Id.Trim() + "' and Reg_No = " + RESERVE_NO;
            }
            else
            {
                // Reservations have no separate upgrade column here; REGN_ID is read into the
                // upgrade room slot, and A3_3 and A3_2 are always 0.
                sSql = "Select convert(varchar,departure_dt,101) as 'DepDt', Plan_Id, Pax, Plan_Amt, Guest_Ty_Id,Currency_Id, Plan_Disc_Per, Plan_Disc_Amt, Plan_Amt_Forn, child, Pl_C,Room_Ty_Id,REGN_ID as upgrade_room_ty_id,Rate_Ty_Id, Ch_2, Ch_3,0 as A3_3,0 as A3_2, pl_c_f From FO_RESERVE Where Company_Id = '" + Company_Id.Trim() + "' and Reserve_No = " + RESERVE_NO;
            }
            DataTable dt_USD_Reservation_Detail = objConn.GetDT(Db_Type, sSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
            double PAX = 0;
            // With no booking row, all rates, counts and ids stay at their defaults, so every
            // returned amount ends up 0.
            if (dt_USD_Reservation_Detail != null && dt_USD_Reservation_Detail.Rows.Count > 0)
            {
                Res_Dep_Dt = dt_USD_Reservation_Detail.Rows[0]["DepDt"].ToString().Trim();
                if (dt_USD_Reservation_Detail.Rows[0]["CHILD"].ToString().Trim() != "") dbChild1 = System.Convert.ToInt32(dt_USD_Reservation_Detail.Rows[0]["CHILD"].ToString().Trim());
                else dbChild1 = 0;
                if (dt_USD_Reservation_Detail.Rows[0]["Pl_C"].ToString().Trim() != "") P_C = System.Convert.ToDouble(dt_USD_Reservation_Detail.Rows[0]["Pl_C"].ToString().Trim());
                else P_C = 0;
                if (dt_USD_Reservation_Detail.Rows[0]["Ch_2"].ToString().Trim() != "") dbChild2 = System.Convert.ToInt32(dt_USD_Reservation_Detail.Rows[0]["Ch_2"].ToString().Trim());
                else dbChild2 = 0;
                if (dt_USD_Reservation_Detail.Rows[0]["Ch_3"].ToString().Trim() != "") dbChild3 = System.Convert.ToInt32(dt_USD_Reservation_Detail.Rows[0]["Ch_3"].ToString().Trim());
                else dbChild3 = 0;
                // REG_NO is reused to hold the Pax count, not a registration number.
                if (dt_USD_Reservation_Detail.Rows[0]["Pax"].ToString().Trim() != "") REG_NO = System.Convert.ToInt64(dt_USD_Reservation_Detail.Rows[0]["Pax"].ToString().Trim());
                else REG_NO = 0;
                if (dt_USD_Reservation_Detail.Rows[0]["A3_3"].ToString().Trim() != "") A3_3 = System.Convert.ToInt32(dt_USD_Reservation_Detail.Rows[0]["A3_3"].ToString().Trim());
                else A3_3 = 0;

                if (dt_USD_Reservation_Detail.Rows[0]["A3_2"].ToString().Trim() != "") A3_2 = System.Convert.ToInt32(dt_USD_Reservation_Detail.Rows[0]["A3_2"].ToString().Trim());
                else A3_2 = 0;

                // Both A3 counts come off the pax first; A3_2 is then also used up against the
                // child counts, with the youngest-numbered group last.
                REG_NO = REG_NO - (A3_3 + A3_2);

                // A3_2 is consumed against child group 3, then group 2, then group 1. Example:
                // Ch_3=1, Ch_2=2, A3_2=2 gives Ch_3=0 with A3_2=1, then Ch_2=1 with A3_2=0, and
                // Ch_1 is left unchanged.
                if (dbChild3 > 0 && A3_2 > 0)
                {
                    if (dbChild3 > A3_2)
                    {
                        dbChild3 = dbChild3 - A3_2;
                        A3_2 = 0;
                    }
                    else
                    {
                        A3_2 = A3_2 - dbChild3;
                        dbChild3 = 0;
                    }


                }

                if (dbChild2 > 0 && A3_2 > 0)
                {
                    if (dbChild2 > A3_2)
                    {
                        dbChild2 = dbChild2 - A3_2;
                        A3_2 = 0;
                    }
                    else
                    {
                        A3_2 = A3_2 - dbChild2;
                        dbChild2 = 0;
                    }


                }

                if (dbChild1 > 0 && A3_2 > 0)
                {
                    if (dbChild1 > A3_2)
                    {
                        dbChild1 = dbChild1 - A3_2;
                        A3_2 = 0;
                    }
                    else
                    {
                        A3_2 = A3_2 - dbChild1;
                        dbChild1 = 0;
                    }


                }

                // PAX starts as the adjusted pax; the Plan_Compute_Type 1 branch later lowers it
                // for children that have no child rate.
                PAX = REG_NO;
                if (dt_USD_Reservation_Detail.Rows[0]["Plan_Amt"].ToString().Trim() != "") dbl_Plan_Amt = System.Convert.ToDouble(dt_USD_Reservation_Detail.Rows[0]["Plan_Amt"].ToString().Trim());
                else dbl_Plan_Amt = 0;
                // A blank guest type becomes "0" so that the complimentary and house-use checks
                // still receive a value.
                if (dt_USD_Reservation_Detail.Rows[0]["Guest_Ty_Id"].ToString().Trim() != "") Guest_Type_Id = dt_USD_Reservation_Detail.Rows[0]["Guest_Ty_Id"].ToString().Trim();
                else Guest_Type_Id = "0";
                if (dt_USD_Reservation_Detail.Rows[0]["Plan_Amt_Forn"].ToString().Trim() != "") Temp_Plan_Amt_Forn = System.Convert.ToDouble(dt_USD_Reservation_Detail.Rows[0]["Plan_Amt_Forn"].ToString().Trim());
                else Temp_Plan_Amt_Forn = 0;
                if (dt_USD_Reservation_Detail.Rows[0]["Pl_C_F"].ToString().Trim() != "") P_C_F = System.Convert.ToDouble(dt_USD_Reservation_Detail.Rows[0]["Pl_C_F"].ToString().Trim());
                else P_C_F = 0;
                if (dt_USD_Reservation_Detail.Rows[0]["Plan_Disc_Amt"].ToString().Trim() != "") PLAN_DISC_AMT = System.Convert.ToDouble(dt_USD_Reservation_Detail.Rows[0]["Plan_Disc_Amt"].ToString().Trim());
                else PLAN_DISC_AMT = 0;
                if (dt_USD_Reservation_Detail.Rows[0]["Plan_Disc_Per"].ToString().Trim() != "") PLAN_DISCOUNT_PER = System.Convert.ToDouble(dt_USD_Reservation_Detail.Rows[0]["Plan_Disc_Per"].ToString().Trim());
                else PLAN_DISCOUNT_PER = 0;
                Plan_Id = dt_USD_Reservation_Detail.Rows[0]["Plan_Id"].ToString().Trim();
                if (dt_USD_Reservation_Detail.Rows[0]["Currency_Id"].ToString().Trim() != "") Curr_Id = dt_USD_Reservation_Detail.Rows[0]["Currency_Id"].ToString().Trim();
                else Curr_Id = "";
                if (dt_USD_Reservation_Detail.Rows[0]["Room_Ty_Id"].ToString().Trim() != "") str_room_typ = dt_USD_Reservation_Detail.Rows[0]["Room_Ty_Id"].ToString().Trim();
                else str_room_typ = "";

                // Cleared before reading so that a blank upgrade column leaves it empty; the
                // weekend check uses the upgrade room in preference to the booked room.
                upgrade_room_typ = "";
                if (dt_USD_Reservation_Detail.Rows[0]["upgrade_room_ty_id"].ToString().Trim() != "")
                    upgrade_room_typ = dt_USD_Reservation_Detail.Rows[0]["upgrade_room_ty_id"].ToString().Trim();

                if (dt_USD_Reservation_Detail.Rows[0]["Rate_Ty_Id"].ToString().Trim() != "") str_rate_typ = dt_USD_Reservation_Detail.Rows[0]["Rate_Ty_Id"].ToString().Trim();
                else str_rate_typ = "";
            }

            // The second, third and foreign child rates come from a separate table; the
            // single-guest case selects zeros, and a missing row leaves all four at 0.
            if (!bCreateForReservation)
            {
                if (K_Ind == 1)
                    sSql = "Select 0 as P_C2, 0 as P_C3, 0 as P_C2_F, 0 as P_C3_F From FO_CHECKIN_C Where Company_Id = '" + Company_Id.Trim() + "' and R_No = " + RESERVE_NO;
                else
                    sSql = "Select P_C2, P_C3, P_C2_F, P_C3_F From FO_CHECKIN_C Where Company_Id = '" + Company_Id.Trim() + "' and R_No = " + RESERVE_NO;
            }
            else
                sSql = "Select P_C2, P_C3, P_C2_F, P_C3_F From FO_RESERVE_C Where Company_Id = '" + Company_Id.Trim() + "' and R_No = " + RESERVE_NO;

            DataTable dt_USD_Reservation_Child = objConn.GetDT(Db_Type, sSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
            if (dt_USD_Reservation_Child != null && dt_USD_Reservation_Child.Rows.Count > 0)
            {
                if (dt_USD_Reservation_Child.Rows[0]["P_C2"].ToString().Trim() != "") P_C2 = System.Convert.ToDouble(dt_USD_Reservation_Child.Rows[0]["P_C2"].ToString().Trim());
                else P_C2 = 0;
                if (dt_USD_Reservation_Child.Rows[0]["P_C3"].ToString().Trim() != "") P_C3 = System.Convert.ToDouble(dt_USD_Reservation_Child.Rows[0]["P_C3"].ToString().Trim());
                else P_C3 = 0;
                if (dt_USD_Reservation_Child.Rows[0]["P_C2_F"].ToString().Trim() != "") P_C2_F = System.Convert.ToDouble(dt_USD_Reservation_Child.Rows[0]["P_C2_F"].ToString().Trim());
                else P_C2_F = 0;
                if (dt_USD_Reservation_Child.Rows[0]["P_C3_F"].ToString().Trim() != "") P_C3_F = System.Convert.ToDouble(dt_USD_Reservation_Child.Rows[0]["P_C3_F"].ToString().Trim());
                else P_C3_F = 0;
            }

            /// wkend tariff store from reservation
            if ((Tariff_Edit_Ind == 1 || F6_Ind == 2) && Q19_Ind == 1)
            {
                // The day difference from departure to c_Ac_Dt is returned as a string; a positive
                // value means c_Ac_Dt is after departure.
                sSql = "SELECT DATEDIFF(D,'" + Res_Dep_Dt + "','" + c_Ac_Dt + "')";
                DepMonth = objConn.GetStr(Db_Type, sSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                // Reservations use AAFO0M0018 and check-ins use AAFO0M0019. The rate date is the
                // departure date when c_Ac_Dt is past it and c_Ac_Dt otherwise. For example, with
                // a departure on the 10th and c_Ac_Dt on the 12th, the difference is 2 and the
                // departure date is looked up.
                sSql = " SELECT P_I, A_P as Plan_Amt, C1_P as Extra_Child, C2_P as Extra_Child2, C3_P as Extra_Child3 FROM " + (bCreateForReservation ? "AAFO0M0018" : "AAFO0M0019") +
                  " WHERE COMPANY_ID ='" + Company_Id.Trim() + "' AND R_NO=" + RESERVE_NO + " And T_Dt ='" + (System.Convert.ToInt32(DepMonth) > 0 ? Res_Dep_Dt : c_Ac_Dt) + "' and P_I is not null";
                DataTable dt = objConn.GetDT(Db_Type, sSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                // A matching stored-rate row replaces the booking's adult and child rates, but
                // only on the currency side that the booking uses.
                if (dt.Rows.Count != 0)
                {
                    if (Curr_Id.Trim() != "" && Curr_Id.Trim() != Base_Currency_Id.Trim())
                    {
                        if (dt.Rows[0]["Plan_Amt"].ToString().Trim() != "") dPlanAmtForn = System.Convert.ToDouble(dt.Rows[0]["Plan_Amt"].ToString().Trim());
                        if (dt.Rows[0]["Extra_Child"].ToString().Trim() != "") P_C_F = System.Convert.ToDouble(dt.Rows[0]["Extra_Child"].ToString().Trim());
                        if (dt.Rows[0]["Extra_Child2"].ToString().Trim() != "") P_C2_F = System.Convert.ToDouble(dt.Rows[0]["Extra_Child2"].ToString().Trim());
                        if (dt.Rows[0]["Extra_Child3"].ToString().Trim() != "") P_C3_F = System.Convert.ToDouble(dt.Rows[0]["Extra_Child3"].ToString().Trim());
                    }
                    else
                    {
                        if (dt.Rows[0]["Plan_Amt"].ToString().Trim() != "") dPlanAmt = System.Convert.ToDouble(dt.Rows[0]["Plan_Amt"].ToString().Trim());
                        if (dt.Rows[0]["Extra_Child"].ToString().Trim() != "") P_C = System.Convert.ToDouble(dt.Rows[0]["Extra_Child"].ToString().Trim());
                        if (dt.Rows[0]["Extra_Child2"].ToString().Trim() != "") P_C2 = System.Convert.ToDouble(dt.Rows[0]["Extra_Child2"].ToString().Trim());
                        if (dt.Rows[0]["Extra_Child3"].ToString().Trim() != "") P_C3 = System.Convert.ToDouble(dt.Rows[0]["Extra_Child3"].ToString().Trim());
                    }

                    // dPlanAmt and dPlanAmtForn are still 0 on the side that was not read, so a
                    // foreign booking sets dbl_Plan_Amt to 0 here. That base figure is then
                    // rebuilt from the foreign amount during currency conversion.
                    dbl_Plan_Amt = dPlanAmt;
                    Temp_Plan_Amt_Forn = dPlanAmtForn;
                }
            }

            // Complimentary and house-use guest types skip the weekend tariff entirely.
            if (!(fnCheckIsItCompliment(Guest_Type_Id)) && !(fnCheckIsItHouseUse(Guest_Type_Id)))
            {
                wkend_room_typ = "";
                if (upgrade_room_typ != "") wkend_room_typ = upgrade_room_typ;
                else wkend_room_typ = str_room_typ;

                wkend_ty_dt = c_Ac_Dt;

                if (fnChkWeekEndTariffAppl(wkend_room_typ, Curr_Id, str_rate_typ, wkend_ty_dt))
                {
                    wkend_rmrates_ind = false;
                    // Any rows already stored in AAFO0M0019 for this number block the weekend
                    // tariff lookup, so stored rates are not overwritten.
                    sSql = "Select COunt(*) As TotCnt from AAFO0M0019 Where Company_Id = '" + Company_Id.Trim() + "' and R_No = " + C_REG_NO;
                    DataTable dt_R_No = objConn.GetDT(Db_Type, sSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                    if (dt_R_No != null && dt_R_No.Rows.Count > 0)
                    {
                        if (dt_R_No.Rows[0]["TotCnt"].ToString().Trim() != "")
                        {
                            if (System.Convert.ToInt64(dt_R_No.Rows[0]["TotCnt"].ToString().Trim()) > 0)
                                wkend_rmrates_ind = true;
                        }
                    }
                    // Rate types that resolve to "V" also skip the weekend tariff.
                    fnRetRateType(str_rate_typ, ref rate_type);
                    if (rate_type != "V" && wkend_rmrates_ind == false)
                    {
                        // The tariff date key is built by joining date parts. For example,
                        // "03/15/2024" gives "0315", and with Y3_IND equal to 1 it gives "240315"
                        // from the year's last two digits.
                        sSplitDt = c_Ac_Dt.Split('/');
                        if (sSplitDt.Length > 0) s_As_On_Dt = sSplitDt[0].Trim() + sSplitDt[1].Trim();

                        if (Y3_IND == 1)
                        {
                            if (sSplitDt.Length > 0) s_As_On_Dt = sSplitDt[2].Trim().Substring(2, 2) + sSplitDt[0].Trim() + sSplitDt[1].Trim();
                        }



                        // Room_Ty_Id ' ' rows match every room type. FROM_DT and TO_DT are
                        // compared as strings against the key, so both must use the same layout.
                        // Only the first returned row is used.
                        sSql = "Select W_ADLPL as Plan_Amt,W_CHLPL11 as Extra_Child, W_CHLPL12 as Extra_Child2, W_CHLPL13 as Extra_Child3 From FO_ROOM_TYPE_TARIFF Where Company_Id = '" + Company_Id.Trim() + "' And (Room_Ty_Id = '" + wkend_room_typ + "' OR Room_Ty_Id = ' ') And Rate_Ty_Id = '" + str_rate_typ.Trim() + "' And Currency_ID = '" + Curr_Id + "' And '" + s_As_On_Dt + "' >= FROM_DT AND '" + s_As_On_Dt + "' <= TO_DT";
                        DataTable dt_TN = objConn.GetDT(Db_Type, sSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                        if (dt_TN != null && dt_TN.Rows.Count > 0)
                        {

                            // As with the stored rates, only the side matching the booking
                            // currency is refreshed. A blank column sets its rate to 0 rather than
                            // keeping the earlier value.
                            if (Curr_Id != "" && Curr_Id != Base_Currency_Id)
                            {
                                if (dt_TN.Rows[0]["Plan_Amt"].ToString().Trim() != "") dPlanAmtForn = System.Convert.ToDouble(dt_TN.Rows[0]["Plan_Amt"].ToString().Trim());
                                else dPlanAmtForn = 0;
                                if (dt_TN.Rows[0]["Extra_Child"].ToString().Trim() != "") P_C_F = System.Convert.ToDouble(dt_TN.Rows[0]["Extra_Child"].ToString().Trim());
                                else P_C_F = 0;
                                if (dt_TN.Rows[0]["Extra_Child2"].ToString().Trim() != "") P_C2_F = System.Convert.ToDouble(dt_TN.Rows[0]["Extra_Child2"].ToString().Trim());
                                else P_C2_F = 0;
                                if (dt_TN.Rows[0]["Extra_Child3"].ToString().Trim() != "") P_C3_F = System.Convert.ToDouble(dt_TN.Rows[0]["Extra_Child3"].ToString().Trim());
                                else P_C3_F = 0;
                            }
                            else
                            {
                                if (dt_TN.Rows[0]["Plan_Amt"].ToString().Trim() != "") dPlanAmt = System.Convert.ToDouble(dt_TN.Rows[0]["Plan_Amt"].ToString().Trim());
                                else dPlanAmt = 0;
                                if (dt_TN.Rows[0]["Extra_Child"].ToString().Trim() != "") P_C = System.Convert.ToDouble(dt_TN.Rows[0]["Extra_Child"].ToString().Trim());
                                else P_C = 0;
                                if (dt_TN.Rows[0]["Extra_Child2"].ToString().Trim() != "") P_C2 = System.Convert.ToDouble(dt_TN.Rows[0]["Extra_Child2"].ToString().Trim());
                                else P_C2 = 0;
                                if (dt_TN.Rows[0]["Extra_Child3"].ToString().Trim() != "") P_C3 = System.Convert.ToDouble(dt_TN.Rows[0]["Extra_Child3"].ToString().Trim());
                                else P_C3 = 0;
                            }

                            // Again the unread side is 0; for foreign bookings the base amounts
                            // are recalculated in the conversion block that follows.
                            dbl_Plan_Amt = dPlanAmt;
                            Temp_Plan_Amt_Forn = dPlanAmtForn;
                        }
                    }
                }
            }

            cur_rte = 0;
            // This check ignores case, and only foreign bookings enter it; for these, every base
            // amount is rebuilt from its foreign counterpart, replacing whatever base values were
            // read earlier.
            if (Curr_Id.Trim() != "" && Curr_Id.ToUpper() != Base_Currency_Id.ToUpper())
            {
                sSql = "Select Sale_Conv_Rate,Currency_Id, Currency_Nm, Val_Decim_Limit, C_S_A From MST_CURRENCY where Currency_Id = '" + Curr_Id + "'";
                DataTable dt_USD_Currency_Master = objConn.GetDT(Db_Type, sSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                if (dt_USD_Currency_Master != null && dt_USD_Currency_Master.Rows.Count > 0)
                {
                    // The C_S_A column replaces the sale conversion rate only when Z6_Ind is 1 and
                    // EXT_CHRG_EDIT_IND is 8; if no currency row is found, the rate stays 0 and
                    // every converted amount is 0 before rounding.
                    if (Z6_Ind == 1 && Ext_Chg_Edit_Ind == 8)
                    {
                        if (dt_USD_Currency_Master.Rows[0]["C_S_A"].ToString().Trim() != "") cur_rte = System.Convert.ToDouble(dt_USD_Currency_Master.Rows[0]["C_S_A"].ToString().Trim());
                        else cur_rte = 0;
                    }
                    else
                    {
                        if (dt_USD_Currency_Master.Rows[0]["Sale_Conv_Rate"].ToString().Trim() != "") cur_rte = System.Convert.ToDouble(dt_USD_Currency_Master.Rows[0]["Sale_Conv_Rate"].ToString().Trim());
                        else cur_rte = 0;
                    }

                }

                // Example: a foreign plan amount of 100 at a rate of 82.5 gives 8250 before
                // rounding. fnGetRoundOffAmt leaves its result in WHOLEAMT, which is read back,
                // and an empty result gives 0.
                dbl_Plan_Amt = Temp_Plan_Amt_Forn * cur_rte;
                clsComm.fnGetRoundOffAmt(dbl_Plan_Amt, System.Convert.ToInt32(sRd_Off_Ind));
                if (clsComm.WHOLEAMT != "") dbl_Plan_Amt = System.Convert.ToDouble(clsComm.WHOLEAMT);
                else dbl_Plan_Amt = 0;


                P_C = P_C_F * cur_rte;
                clsComm.fnGetRoundOffAmt(P_C, System.Convert.ToInt32(sRd_Off_Ind));
                if (clsComm.WHOLEAMT != "") P_C = System.Convert.ToDouble(clsComm.WHOLEAMT);
                else P_C = 0;

                P_C2 = P_C2_F * cur_rte;
                clsComm.fnGetRoundOffAmt(P_C2, System.Convert.ToInt32(sRd_Off_Ind));
                if (clsComm.WHOLEAMT != "") P_C2 = System.Convert.ToDouble(clsComm.WHOLEAMT);
                else P_C2 = 0;

                P_C3 = P_C3_F * cur_rte;
                clsComm.fnGetRoundOffAmt(P_C3, System.Convert.ToInt32(sRd_Off_Ind));
                if (clsComm.WHOLEAMT != "") P_C3 = System.Convert.ToDouble(clsComm.WHOLEAMT);
                else P_C3 = 0;

            }

            /////Child Computation
            RET_PLAN_AMT_ADULT = dbl_Plan_Amt;

            dPlanAmt = 0; dPlanAmtForn = 0;
            // A discount applies only when the stored discount amount is non-zero; a percentage on
            // its own, with a zero amount, gives no discount.
            if (PLAN_DISC_AMT == 0)
            {
                dPlanAmt = dbl_Plan_Amt;
                dPlanAmtForn = Temp_Plan_Amt_Forn;
            }
            else
            {
                if (PLAN_DISCOUNT_PER == 0)
                {
                    dPlanAmt = dbl_Plan_Amt - PLAN_DISC_AMT;
                    // A flat discount subtracts the same number from both the base and the foreign
                    // amounts.
                    dPlanAmtForn = Temp_Plan_Amt_Forn - PLAN_DISC_AMT;
                }
                else
                {
                    // The percentage recomputes the base discount and applies the same percentage
                    // separately to the foreign amount. Example: base 1000 and foreign 12 at 10%
                    // give a discount of 100, a base of 900 and a foreign amount of 10.8.
                    PLAN_DISC_AMT = dbl_Plan_Amt * PLAN_DISCOUNT_PER / 100;
                    dPlanAmt = dbl_Plan_Amt - PLAN_DISC_AMT;

                    dChrDisc = Temp_Plan_Amt_Forn * PLAN_DISCOUNT_PER / 100;
                    dPlanAmtForn = Temp_Plan_Amt_Forn - dChrDisc;
                }
            }

            // Plan_Compute_Type 1 prices every person; 4 leaves the single discounted rate
            // unchanged; any other value adds one child rate for each child group present.
            switch (Plan_Typ)
            {
                // Example: rate 1000, PAX 3, one group-1 child at 400 and one group-2 child with
                // no rate. PAX drops to 2, dTemp1 is 600, and the total is 2000 - 600 = 1400,
                // which is one adult at 1000 plus one child at 400.
                case 1:
                    if (P_C > 0 && dbChild1 > 0)
                    {
                        dTemp1 = (dPlanAmt - P_C) * dbChild1;
                        dTemp2 = (dPlanAmtForn - P_C_F) * dbChild1;
                    }
                    else PAX -= dbChild1;

                    if (P_C2 > 0 && dbChild2 > 0)
                    {
                        Temp_Plan_Amt_Child2 = (dPlanAmt - P_C2) * dbChild2;
                        Temp_Plan_Amt_Child2_Forn = (dPlanAmtForn - P_C2_F) * dbChild2;
                    }
                    else PAX -= dbChild2;

                    if (P_C3 > 0 && dbChild3 > 0)
                    {
                        Temp_Plan_Amt_Child3 = (dPlanAmt - P_C3) * dbChild3;
                        Temp_Plan_Amt_Child3_Forn = (dPlanAmtForn - P_C3_F) * dbChild3;
                    }
                    else PAX -= dbChild3;

                    // At this point every remaining person is charged the full rate; the block
                    // below swaps the full rate for the child rate for each child in a group that
                    // has one.
                    dPlanAmt = dPlanAmt * PAX;


                    dPlanAmtForn = dPlanAmtForn * PAX;


                    if (P_C > 0 && dbChild1 > 0)
                    {
                        dPlanAmt -= dTemp1;
                        dPlanAmtForn -= dTemp2;
                    }

                    if (P_C2 > 0 && dbChild2 > 0)
                    {
                        dPlanAmt -= Temp_Plan_Amt_Child2;
                        dPlanAmtForn -= Temp_Plan_Amt_Child2_Forn;
                    }

                    if (P_C3 > 0 && dbChild3 > 0)
                    {
                        dPlanAmt -= Temp_Plan_Amt_Child3;
                        dPlanAmtForn -= Temp_Plan_Amt_Child3_Forn;
                    }


                    break;
                case 4:
                    //None Computation
                    break;
                // Each group is added once, whatever its count. Example: rate 1000 with groups 1
                // and 2 at 400 and 300 gives 1700, even if group 1 holds two children.
                default:
                    if (P_C > 0 && dbChild1 > 0)
                    {
                        dPlanAmt += P_C;
                        dPlanAmtForn += P_C_F;
                    }

                    if (P_C2 > 0 && dbChild2 > 0)
                    {
                        dPlanAmt += P_C2;
                        dPlanAmtForn += P_C2_F;
                    }

                    if (P_C3 > 0 && dbChild3 > 0)
                    {
                        dPlanAmt += P_C3;
                        dPlanAmtForn += P_C3_F;
                    }

                    break;
            }

            // Only the charge types N, E, Q, R and U scale by the chargeable days. Example: a
            // total of 1400 for 3 days becomes 4200; any other type returns the single-period
            // amount.
            if (DefTar_Chrg_Ind == "N" || DefTar_Chrg_Ind == "E" || DefTar_Chrg_Ind == "Q" || DefTar_Chrg_Ind == "R" || DefTar_Chrg_Ind == "U")
            {
                dPlanAmt = dPlanAmt * C_CHR_DAYS;
                dPlanAmtForn = dPlanAmtForn * C_CHR_DAYS;
            }



            // The discount and the child rates are returned per unit, without the pax, child count
            // or day multiplications applied to the totals.
            RET_PLAN_AMT = (dPlanAmt);
            RET_PLAN_AMT_FORN = dPlanAmtForn;
            RET_PLAN_DISC_AMT = PLAN_DISC_AMT;
            RET_PLAN_CHILD_AMT = P_C;
            RET_PLAN_CHILD_AMT_FORN = P_C_F;
            RET_PLAN_CHILD2_AMT = P_C2;
            RET_PLAN_CHILD2_AMT_FORN = P_C2_F;
            RET_PLAN_CHILD3_AMT = P_C3;
            RET_PLAN_CHILD3_AMT_FORN = P_C3_F;
        }
    }
}
