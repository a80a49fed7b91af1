/*
 * Computes the amount one stay owes for its package items on one posting date, and provides
 * tax-status lookups for parties, guests and guest types. fnGetPckgAmt reads company settings, the
 * check-in or reservation row and its BB_IND tariff flag. It then walks the package item rows: the
 * charge type decides whether each item bills on C_Ac_Dt, the amount is converted and rounded, and
 * a revenue head and tax structure are resolved. Tax from clsTaxCalc is added on top, and each
 * line can be recorded in dtPckgItems. fnCheckFornGst serves charge type 12 of that loop.
 * fnGetPckgAmt and fnCheckFornGst use the class's own connection fields; fnIsItSEZ and
 * fnLoadDiplomatTaxes use the connection objects passed to them.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Data;

namespace WinTariffPosting
{
    public partial class clsCreatePlanPost
    {
        /// <summary>
        /// Returns the sum, over all package item rows, of each line amount plus its tax, or 0 when
        /// the stay has no items. C_REG_NO is a registration number when bCreateForReservation is
        /// false and a reservation number when it is true. C_Ac_Dt must be text in mm/dd/yyyy form,
        /// because several charge types compare it as a string with dates the queries format with
        /// style 101.
        /// </summary>
        public double fnGetPckgAmt(string C_ROOM_NO, Int64 C_REG_NO, string C_Ac_Dt, string aRoom_Ty_Id, string aRate_Ty, string C_CURR,
            int C_PAX, double PckgDisc, double sale_Conv, int Effective_Dt_Conv_Appl_Ind, int Z6_Ind, int Currency_Gain_Appl_Ind, bool bCreateForReservation, DataTable dtPckgItems = null)
        {
            bool TaxDone = false;
            bool bRet = false;
            string strSql = "";
            double aRoom_Amt = 0, aGuest_Amt = 0, aTax_Amt = 0, aTotal_Amt = 0, Exch_Rt = 0, aT_Amt = 0;
            int aAdult = 0, aChild = 0, aChild2 = 0, aChild3 = 0, aNoDecimals = 0, aInc_Ind = 0, aK_Tax = 0, SEZ_RT_APPL_IND = 0;
            string aRevenue_Outlet_Id = "", aRevenue_ID = "";
            string aCurrency_Id = "", aTariff_Ind = "", aTax_Structure_Id = "";
            string aCurrency_ID = "", aGuest_Id = "", R_UpgradeRmTyId = "", R_RoomTyId = "", R_RateTyId = "", strArr = "", strDep = "";
            double aA_Amt = 0, aB_Amt = 0, aC_Amt = 0, aD_Amt = 0, ACh_D = 0, vDisc_Perc = 0, CurrAmt_Updation = 0;
            clsTaxCalc objTaxCalc = new clsTaxCalc();
            objTaxCalc.COMPANY_ID = Company_Id.Trim();
            clsFormat objFormat = new clsFormat();

            // Also sets the class field Base_Currency_Id, which later becomes the default item
            // currency and the rounding currency. If the company row is missing, that field keeps
            // its earlier value and aNoDecimals stays 0.
            strSql = "SELECT ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT, ISNULL(In_Gst_Ind,0) AS In_Gst_Ind, ISNULL(K_Tax,0) AS K_Tax FROM MST_COMPANY WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "'";
            DataTable Generaldt = objConn.GetDT(Db_Type, strSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
            if (Generaldt != null && Generaldt.Rows.Count > 0)
            {
                Base_Currency_Id = Generaldt.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                aNoDecimals = Convert.ToInt32(Generaldt.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
                SEZ_RT_APPL_IND = Convert.ToInt32(Generaldt.Rows[0]["In_Gst_Ind"].ToString().Trim());
                aK_Tax = Convert.ToInt32(Generaldt.Rows[0]["k_Tax"].ToString().Trim());
            }
            // When M10_Ind is 1, items whose H_Ind is "R" keep the revenue head and outlet stored
            // on the item row instead of those of their guest item.
            strSql = "Select ISNULL(M10_Ind,0) AS M10_Ind from FO_CONT Where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "'";
            DataTable dtTemp = objConn.GetDT(Db_Type, strSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
            if (dtTemp != null && dtTemp.Rows.Count > 0)
            {
                aInc_Ind = Convert.ToInt32(dtTemp.Rows[0]["M10_Ind"].ToString().Trim());
            }

            // S20_Ind equal to 1 leaves converted foreign amounts unrounded; any other value
            // rounds them through FloatFormat. Convert.ToInt16 needs a numeric string here, so an
            // empty result throws FormatException.
            strSql = "Select ISNULL(S20_Ind,0) AS S20Ind from FO_CONTROL Where Company_Id = '" + fnSqlStr(COMPANY_ID) + "'";
            int iTaxCalculation = Convert.ToInt16(objConn.GetStr(Db_Type, strSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd));
            // The reservation query selects guest_party_Id and REGN_ID under the same aliases as
            // the check-in query, so the reading code below serves both sources. Style 101 formats
            // the dates as mm/dd/yyyy.
            if (bCreateForReservation==false)
                strSql = "Select Pax, Adult, Child, Ch_2, Ch_3,CONVERT(varchar,Arrival_Dt,101) As Arrival_Dt, CONVERT(varchar,Departure_Dt,101) As Departure_Dt, Currency_Id, RATE_TY_ID,ROOM_TY_ID,CONV_RATE,GUEST_ID,PARTY_ID,UPGRADE_ROOM_TY_ID As UpgradeRmTyId From FO_CHECKIN Where Company_Id ='" + fnSqlStr(Company_Id.Trim()) + "' and Reg_No =" + C_REG_NO;
            else
                strSql = "Select Pax, Adult, Child, Ch_2, Ch_3,CONVERT(varchar,Arrival_Dt,101) As Arrival_Dt, CONVERT(varchar,Departure_Dt,101) As Departure_Dt, Currency_Id, RATE_TY_ID,ROOM_TY_ID, CONV_RATE,GUEST_ID,guest_party_Id as PARTY_ID,REGN_ID As UpgradeRmTyId From FO_RESERVE Where Company_Id ='" + fnSqlStr(Company_Id.Trim()) + "' and Reserve_No =" + C_REG_NO;
            DataTable Dt2 = objConn.GetDT(Db_Type, strSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
            // With no stay row, all occupant counts stay 0 and both dates stay empty. Per-head
            // amounts then come to 0, and date tests compare against empty strings.
            if (Dt2 != null && Dt2.Rows.Count > 0)
            {
                if (Dt2.Rows[0]["Adult"].ToString().Trim() != "")
                    aAdult = Convert.ToInt32(Dt2.Rows[0]["Adult"].ToString().Trim());
                if (Dt2.Rows[0]["Child"].ToString().Trim() != "")
                    aChild = Convert.ToInt32(Dt2.Rows[0]["Child"].ToString().Trim());
                if (Dt2.Rows[0]["Ch_2"].ToString().Trim() != "")
                    aChild2 = Convert.ToInt32(Dt2.Rows[0]["Ch_2"].ToString().Trim());
                if (Dt2.Rows[0]["Ch_3"].ToString().Trim() != "")
                    aChild3 = Convert.ToInt32(Dt2.Rows[0]["Ch_3"].ToString().Trim());
                strArr = Dt2.Rows[0]["Arrival_Dt"].ToString().Trim();
                strDep = Dt2.Rows[0]["Departure_Dt"].ToString().Trim();
                // The stay's own Pax overrides the C_PAX argument when present.
                if (Dt2.Rows[0]["Pax"].ToString().Trim() != "")
                    C_PAX = Convert.ToInt32(Dt2.Rows[0]["Pax"].ToString().Trim());
                aCurrency_ID = Dt2.Rows[0]["Currency_Id"].ToString().Trim();
                R_RateTyId = Dt2.Rows[0]["RATE_TY_ID"].ToString().Trim();
                R_RoomTyId = Dt2.Rows[0]["ROOM_TY_ID"].ToString().Trim();
                R_UpgradeRmTyId = Dt2.Rows[0]["UpgradeRmTyId"].ToString().Trim();
                if (Dt2.Rows[0]["CONV_RATE"].ToString().Trim() != "")
                {
                    Exch_Rt = Convert.ToDouble(Dt2.Rows[0]["CONV_RATE"].ToString().Trim());
                }
                else
                {
                    Exch_Rt = 1;
                }

                aGuest_Id = Dt2.Rows[0]["GUEST_ID"].ToString().Trim();
            }
            // BB_IND is looked up for the stay's room type, rate type and currency. When that
            // finds nothing and UpgradeRmTyId is set, it is looked up again with that value as the
            // room type. A value of 1 or 2 suppresses tax on every item and blanks the tax
            // structure passed into dtPckgItems; an empty result in both lookups leaves it 0.
            Int16 aBB_Incl = 0; string strBBIncl;
            string[] strBBInclArr = new string[9] { "Select ISNULL(BB_IND,0) AS BB_IND From FO_ROOM_TYPE_TARIFF Where Company_Id ='", fnSqlStr(COMPANY_ID), "' and Room_Ty_Id = '", fnSqlStr(R_RoomTyId), "' and Rate_Ty_Id = '", fnSqlStr(R_RateTyId), "' and Currency_Id ='", fnSqlStr(aCurrency_ID), "'" };
            strBBIncl = String.Concat(strBBInclArr);
            string roomty_bbinc = objConn.GetStr(Db_Type, strBBIncl, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
            if (roomty_bbinc != "")
            {
                aBB_Incl = Convert.ToInt16(roomty_bbinc);
            }
            else if (R_UpgradeRmTyId != "")
            {
                strBBInclArr = new string[9] { "Select ISNULL(BB_IND,0) AS BB_IND From FO_ROOM_TYPE_TARIFF Where Company_Id ='", fnSqlStr(COMPANY_ID), "' and Room_Ty_Id = '", fnSqlStr(R_UpgradeRmTyId), "' and Rate_Ty_Id = '", fnSqlStr(R_RateTyId), "' and Currency_Id ='", fnSqlStr(aCurrency_ID), "'" };
                strBBIncl = String.Concat(strBBInclArr);
                roomty_bbinc = objConn.GetStr(Db_Type, strBBIncl, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                if (roomty_bbinc != "")
                {
                    aBB_Incl = Convert.ToInt16(roomty_bbinc);
                }
            }

            // Only rows with B_Ind = 1 for this R_No are read. st_dt and ed_dt are style 101 text
            // copies of s_dt and e_dt, used by charge type 13.
            if (bCreateForReservation==false)
                strSql = "Select convert(varchar,s_dt,101) as st_dt,convert(varchar,e_dt,101) as ed_dt,It_Id, C_Ur as Cur, Q_ty as IT_Qty , Rt_Rm as Rt, Ch_Ty,  Ch_D, Rt_A as A_A, Rt_C1 as B_A, Rt_C2 as C_A, Rt_C3 as D_A,  C_Ur as Ch_C, H_IND, RV_OT, RV_ID, S_Dt, E_Dt, D_P from AAFO0M0122 Where Company_ID ='" + fnSqlStr(Company_Id.Trim()) + "' And B_Ind =1 and R_No = " + C_REG_NO;
            else
                strSql = "Select convert(varchar,s_dt,101) as st_dt,convert(varchar,e_dt,101) as ed_dt,It_Id, C_Ur as Cur, Q_ty as IT_Qty , Rt_Rm as Rt, Ch_Ty,  Ch_D, Rt_A as A_A, Rt_C1 as B_A, Rt_C2 as C_A, Rt_C3 as D_A,  C_Ur as Ch_C, H_IND, RV_OT, RV_ID, S_Dt, E_Dt, D_P from AAFO0M0121 Where  Company_ID ='" + fnSqlStr(Company_Id.Trim()) + "' And B_Ind =1 and R_No = " + C_REG_NO;
            DataTable dt = objConn.GetDT(Db_Type, strSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Inside the loop aRoom_Amt becomes the item's line amount, and aTotal_Amt
                // accumulates lines and taxes across all rows.
                for (int i = 0; i <= (dt.Rows.Count - 1); i++)
                {
                    aTariff_Ind = dt.Rows[i]["H_Ind"].ToString().Trim();
                    aRevenue_ID = dt.Rows[i]["RV_ID"].ToString().Trim();
                    aRevenue_Outlet_Id = dt.Rows[i]["RV_OT"].ToString().Trim();
                    aCurrency_Id = dt.Rows[i]["Cur"].ToString().Trim();
                    
                    // A blank item currency counts as the base currency, which decides both
                    // currency branches further down.
                    if (aCurrency_Id == "")
                        aCurrency_Id = Base_Currency_Id;
                    if (dt.Rows[i]["D_P"].ToString().Trim() != "")
                    {
                        vDisc_Perc =Convert.ToDouble(dt.Rows[i]["D_P"].ToString().Trim());
                    }
                    else
                    {
                        vDisc_Perc = 0;
                    }

                    // The package discount is taken off the room amount as a percentage, e.g. Rt
                    // 1000 with PckgDisc 10 gives 900.
                    if (dt.Rows[i]["Rt"].ToString().Trim() != "")
                        aRoom_Amt = Convert.ToDouble(dt.Rows[i]["Rt"].ToString().Trim());
                    else
                        aRoom_Amt = 0;
                    if (PckgDisc != 0)
                        aRoom_Amt -= (aRoom_Amt * (PckgDisc / 100));
                    
                    // With an empty Ch_Ty, the room amount alone is charged and no date rule
                    // applies. A Ch_Ty that matches no branch below also keeps the room amount,
                    // with the guest amount at 0.
                    aGuest_Amt = 0;
                    if (dt.Rows[i]["Ch_Ty"].ToString().Trim() != "")
                    {
                        // Each billing branch charges per head: Adult × A_A + Child × B_A + Ch_2 ×
                        // C_A + Ch_3 × D_A, e.g. 2 adults at 500 and 1 child at 200 give 1200. A
                        // branch that does not bill zeroes aRoom_Amt, so the whole line becomes 0.
                        aA_Amt = 0; aB_Amt = 0; aC_Amt = 0; aD_Amt = 0; ACh_D = 0;
                        if (dt.Rows[i]["A_A"].ToString().Trim() != "")
                            aA_Amt = Convert.ToDouble(dt.Rows[i]["A_A"].ToString().Trim());
                        if (dt.Rows[i]["B_A"].ToString().Trim() != "")
                            aB_Amt = Convert.ToDouble(dt.Rows[i]["B_A"].ToString().Trim());
                        if (dt.Rows[i]["C_A"].ToString().Trim() != "")
                            aC_Amt = Convert.ToDouble(dt.Rows[i]["C_A"].ToString().Trim());
                        if (dt.Rows[i]["D_A"].ToString().Trim() != "")
                            aD_Amt = Convert.ToDouble(dt.Rows[i]["D_A"].ToString().Trim());
                        else
                            aD_Amt = 0;
                        if (dt.Rows[i]["Ch_D"].ToString().Trim() != "")
                            ACh_D = Convert.ToDouble(dt.Rows[i]["Ch_D"].ToString().Trim());
                        // Charge type 02 bills on every posting date.
                        if (dt.Rows[i]["Ch_Ty"].ToString().Trim() == "02")
                        {
                            aGuest_Amt = (aAdult * aA_Amt) + (aChild * aB_Amt) + (aChild2 * aC_Amt) + (aChild3 * aD_Amt);
                        }
                        else if (dt.Rows[i]["Ch_Ty"].ToString().Trim() == "01")
                        {
                            // Charge type 01 bills only on the arrival date; the string match
                            // requires both dates in the same mm/dd/yyyy form.
                            if (strArr.Trim() == C_Ac_Dt.Trim())
                            {
                                aGuest_Amt = (aAdult * aA_Amt) + (aChild * aB_Amt) + (aChild2 * aC_Amt) + (aChild3 * aD_Amt);
                            }
                            else
                            {
                                aRoom_Amt = 0;
                            }
                        }
                        else if (dt.Rows[i]["Ch_Ty"].ToString().Trim() == "05")
                        {
                            // Charge type 05 bills for the first Ch_D days, counting arrival as
                            // day one. With arrival 01/10 and Ch_D 3, AcDt is 01/12: posting 01/12
                            // gives a difference of 0 and bills, while 01/13 gives 1 and does not.
                            // With Ch_D 0, even the arrival date gives 1 and does not bill.
                            string strAcDt ="SELECT CONVERT(VARCHAR(10), DATEADD(DAY," + (ACh_D -1) + ",'" +  fnSqlStr(strArr) + "'),101) AS CURDT";
                            string AcDt = objConn.GetStr(Db_Type, strAcDt, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                            string[] strCurrDiffDtArr5 = new string[5] { "SELECT DATEDIFF(\"d\",'", fnSqlStr(AcDt), "','", fnSqlStr(C_Ac_Dt), "') AS CURRDIFFDATE" };
                            string strCurrDiffDt5 = String.Concat(strCurrDiffDtArr5);
                            DataTable DtCurrDiffDt5 = objConn.GetDT(Db_Type, strCurrDiffDt5, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                            double aDays5 = 0;
                            if (DtCurrDiffDt5 != null && DtCurrDiffDt5.Rows.Count > 0)
                            {
                                aDays5 = Convert.ToDouble(DtCurrDiffDt5.Rows[0]["CURRDIFFDATE"].ToString().Trim());
                            }
                            if (aDays5 <= 0)
                            {
                                aGuest_Amt = (aAdult * aA_Amt) + (aChild * aB_Amt) + (aChild2 * aC_Amt) + (aChild3 * aD_Amt);
                            }
                            else
                            {
                                aRoom_Amt = 0;
                            }
                        }
  
                        else if (dt.Rows[i]["Ch_Ty"].ToString().Trim() == "03")
                        {
                            // Charge type 03 bills on the arrival date and every second day after
                            // it. With arrival 01/10, posting 01/12 gives 2 and bills, and 01/11
                            // gives 1 and does not; a negative odd difference leaves a remainder
                            // of -1 and does not bill.
                            string[] strCurrDiffDtArr3 = new string[5] { "SELECT DATEDIFF(\"d\",'", fnSqlStr(strArr), "','", fnSqlStr(C_Ac_Dt), "') AS CURRDIFFDATE" };
                            string strCurrDiffDt3 = String.Concat(strCurrDiffDtArr3);
                            DataTable DtCurrDiffDt3 = objConn.GetDT(Db_Type, strCurrDiffDt3, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                            double aDays3 = 0;
                            if (DtCurrDiffDt3 != null && DtCurrDiffDt3.Rows.Count > 0)
                            {
                                aDays3 = Convert.ToDouble(DtCurrDiffDt3.Rows[0]["CURRDIFFDATE"].ToString().Trim());
                            }
                            if (strArr.Trim() == C_Ac_Dt.Trim() || aDays3 %2 == 0)
                            {
                                aGuest_Amt = (aAdult * aA_Amt) + (aChild * aB_Amt) + (aChild2 * aC_Amt) + (aChild3 * aD_Amt);
                            }
                            else
                            {
                                aRoom_Amt = 0;
                            }
                        }
                        else if (dt.Rows[i]["Ch_Ty"].ToString().Trim() == "06")
                        {
                            // Charge type 06 bills on every date except the arrival date.
                            if (strArr.Trim() != C_Ac_Dt.Trim())
                            {
                                aGuest_Amt = (aAdult * aA_Amt) + (aChild * aB_Amt) + (aChild2 * aC_Amt) + (aChild3 * aD_Amt);
                            }
                            else
                            {
                                aRoom_Amt = 0;
                            }
                        }
                        else if (dt.Rows[i]["Ch_Ty"].ToString().Trim() == "07")
                        {
                            // Charge type 07 bills on dates before the last night (departure minus
                            // one). From the last night on, it bills only when arrival equals
                            // departure or the day before it. With arrival 01/10 and departure
                            // 01/13, posting 01/11 gives Ac_Dep_1 -1 and bills, while 01/12 gives
                            // 0, Arr_Dep -3 and Arr_Dep_1 -2 and does not. A one-night stay gives
                            // Arr_Dep_1 0 and bills.
                            string[] strCurrDiffDtArr7 = new string[13] { "SELECT DATEDIFF(d,DATEadd(d,-1,'", fnSqlStr(strDep), "'),'", fnSqlStr(C_Ac_Dt), "') AS Ac_Dep_1,DATEDIFF(d,'", fnSqlStr(strDep), "','", fnSqlStr(strArr), "') as Arr_Dep, DATEDIFF(d,DATEadd(d,-1,'", fnSqlStr(strDep), "'),'", fnSqlStr(strArr), "') AS Arr_Dep_1" };
                            string strCurrDiffDt7 = String.Concat(strCurrDiffDtArr7);
                            DataTable DtCurrDiffDt7 = objConn.GetDT(Db_Type, strCurrDiffDt7, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                            if (!((Convert.ToDouble(DtCurrDiffDt7.Rows[0]["Ac_Dep_1"].ToString().Trim()) >= 0) && Convert.ToDouble(DtCurrDiffDt7.Rows[0]["Arr_Dep"].ToString().Trim()) != 0 && (Convert.ToDouble(DtCurrDiffDt7.Rows[0]["Arr_Dep_1"].ToString().Trim()) != 0)))
							{
                                aGuest_Amt = (aAdult * aA_Amt) + (aChild * aB_Amt) + (aChild2 * aC_Amt) + (aChild3 * aD_Amt);
                            }
                            else
                            {
                                aRoom_Amt = 0;
                            }
                        }
                        else if (dt.Rows[i]["Ch_Ty"].ToString().Trim() == "08")
                        {
                            // Charge type 08 bills only on dates that are neither arrival nor
                            // departure.
                            if ((strArr.Trim() != C_Ac_Dt.Trim()) && (strDep.Trim() != C_Ac_Dt.Trim()))
                            {
                                aGuest_Amt = (aAdult * aA_Amt) + (aChild * aB_Amt) + (aChild2 * aC_Amt) + (aChild3 * aD_Amt);
                            }
                            else
                            {
                                aRoom_Amt = 0;
                            }
                        }
                       
                        else if (dt.Rows[i]["Ch_Ty"].ToString().Trim() == "09")
                        {
                            // Charge type 09 bills on a same-day stay or on the last night, found
                            // as departure minus one day and formatted mm/dd/yyyy so it can be
                            // compared as a string with C_Ac_Dt.
                            string strAcDt = "SELECT CONVERT(VARCHAR(10), DATEADD(DAY, -1,'" + fnSqlStr(strDep) + "'),101) AS CURDT";
                            string AcDt = objConn.GetStr(Db_Type, strAcDt, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                            if (strArr.Trim() == strDep.Trim() || AcDt.Trim() == C_Ac_Dt.Trim())
							{
                                aGuest_Amt = (aAdult * aA_Amt) + (aChild * aB_Amt) + (aChild2 * aC_Amt) + (aChild3 * aD_Amt);
                            }
                            else
                            {
                                aRoom_Amt = 0;
                            }
                        }

                        else if (dt.Rows[i]["Ch_Ty"].ToString().Trim() == "10")
                        {
                            // Charge type 10 bills on the arrival date, on a same-day stay, or on
                            // the last night.
                            string strAcDt = "SELECT CONVERT(VARCHAR(10), DATEADD(DAY, -1,'" + fnSqlStr(strDep) + "'),101) AS CURDT";
                            string AcDt = objConn.GetStr(Db_Type, strAcDt, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                            if (strArr.Trim() == C_Ac_Dt.Trim() || strArr.Trim() == strDep.Trim() || AcDt.Trim() == C_Ac_Dt.Trim())
							{
                                aGuest_Amt = (aAdult * aA_Amt) + (aChild * aB_Amt) + (aChild2 * aC_Amt) + (aChild3 * aD_Amt);
                            }
                            else
                            {
                                aRoom_Amt = 0;
                            }
                        }
                        
                        else if (dt.Rows[i]["Ch_Ty"].ToString().Trim() == "12")
                        {
							// The foreign-guest check for charge type 12 runs at most once per
							// call. TaxDone and bRet hold its result for the remaining type-12
							// items, since the guest is the same for all of them.
							if (TaxDone==false)
							{
									if (fnCheckFornGst(aGuest_Id))
										bRet = true;
									else
										bRet = false;
									
									TaxDone = true;
							}
							if (bRet==true)							
							{
                                 aGuest_Amt = (aAdult * aA_Amt) + (aChild * aB_Amt) + (aChild2 * aC_Amt) + (aChild3 * aD_Amt);
							}
							else
							{
								aRoom_Amt= 0;
							}
                             

                        }
                        else if (dt.Rows[i]["Ch_Ty"].ToString().Trim() == "13")
                        {
                            // PckArvlDt is start minus posting date and PckDeprtDt is end minus
                            // posting date, in days. With start 01/10, end 01/12 and posting
                            // 01/11, they are -1 and 1, so the item bills.
                            string[] strCurrDiffDtArr6 = new string[9] { "SELECT DATEDIFF(d,'", fnSqlStr(C_Ac_Dt), "','", fnSqlStr(dt.Rows[i]["ST_Dt"].ToString().Trim()), "') AS PckArvlDt,DATEDIFF(d,'", fnSqlStr(C_Ac_Dt), "','", fnSqlStr(dt.Rows[i]["ED_Dt"].ToString().Trim()), "') as PckDeprtDt" };
                            string strCurrDiffDt6 = String.Concat(strCurrDiffDtArr6);
                            DataTable DtCurrDiffDt6 = objConn.GetDT(Db_Type, strCurrDiffDt6, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                            // Charge type 13 bills when the posting date is on or after the item's
                            // own start date, and on or before its end date. Without the end test a
                            // posting date after the end date would also bill, since the start test
                            // alone passes once the start date is past.
                            if ((Convert.ToDouble(DtCurrDiffDt6.Rows[0]["PckArvlDt"].ToString().Trim()) <= 0) && Convert.ToDouble(DtCurrDiffDt6.Rows[0]["PckDeprtDt"].ToString().Trim()) >= 0)
							{
                                aGuest_Amt = (aAdult * aA_Amt) + (aChild * aB_Amt) + (aChild2 * aC_Amt) + (aChild3 * aD_Amt);
                            }
                            else
                            {
                                aRoom_Amt = 0;
                            }
                        }
                    }

                    // The guest amount gets the same package discount the room amount already got,
                    // e.g. 1200 at 10 percent becomes 1080.
                    if (aGuest_Amt != 0)
                    {
                        if (PckgDisc != 0)
                            aGuest_Amt = aGuest_Amt - (aGuest_Amt * (PckgDisc / 100));
                    }

                    string strAMt = "";
                    // When the stay currency differs from the item currency, room plus guest
                    // amount is divided by sale_Conv, e.g. (900 + 1080) / 66 = 30. From here
                    // aRoom_Amt holds the combined line amount. When sale_Conv is 0, aRoom_Amt
                    // keeps the room amount alone and the guest amount is not added.
                    if (aCurrency_ID != aCurrency_Id)//If Guest Primary Currency is Not Same As Room Currency
                    {
                        if (sale_Conv != 0)
                        {
                            if (iTaxCalculation == 1)
                                strAMt = Convert.ToString((aRoom_Amt + aGuest_Amt) / sale_Conv);
                            else
                                strAMt = objFormat.FloatFormat(Db_Type, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, ((aRoom_Amt + aGuest_Amt) / sale_Conv), "", Base_Currency_Id, aNoDecimals);

                            if (strAMt != "")
                                aRoom_Amt = Convert.ToDouble(strAMt);
                            
                        }
                    }
                    else
					{
                        // With equal currencies the combined amount is rounded to the company's
                        // decimal limit in the base currency.
                        strAMt = objFormat.FloatFormat(Db_Type, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, (aRoom_Amt + aGuest_Amt), "", Base_Currency_Id, aNoDecimals);
                        if (strAMt != "")
                            aRoom_Amt = Convert.ToDouble(strAMt);
                    }
                    // A base-currency stay with a foreign-currency item multiplies the line amount
                    // by that currency's rate, e.g. 25 at a rate of 80 gives 2000. Since the
                    // currencies differ here, this runs after the division above.
                    if ((aCurrency_ID == Base_Currency_Id) && (aCurrency_Id != Base_Currency_Id))
                    {
                        if (Effective_Dt_Conv_Appl_Ind == 1)
                        {
                            // The effective-dated table supplies the most recent rate whose E_DT
                            // is on or before the posting date; otherwise the single rate in
                            // MST_CURRENCY is used.
                            strSql = "SELECT TOP 1 SALE_CONV_RATE, CURRENCY_NM, C_S_A FROM MST_CURRENCY1 WHERE CURRENCY_ID = '" + fnSqlStr(aCurrency_Id) + "' AND E_DT <='" + fnSqlStr(C_Ac_Dt) + "' ORDER BY E_DT DESC";
                        }
                        else
                        {
                            strSql = "Select Sale_Conv_Rate,Currency_Id, Currency_Nm, Val_Decim_Limit, C_S_A From MST_CURRENCY where Currency_Id = '" + fnSqlStr(aCurrency_Id) + "'";
                        }
                        // If no currency row is found, CurrAmt_Updation keeps the rate of an
                        // earlier item, or 0 on the first, which makes the line amount 0.
                        DataTable Dt1 = objConn.GetDT(Db_Type, strSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                        if (Dt1 != null && Dt1.Rows.Count > 0)
                        {
                            // C_S_A replaces Sale_Conv_Rate as the multiplier only when Z6_Ind is
                            // 1 and Currency_Gain_Appl_Ind is 8.
                            if (Z6_Ind == 1 && Currency_Gain_Appl_Ind == 8)
                            {
                                if (Dt1.Rows[0]["C_S_A"].ToString().Trim() != "")
                                    CurrAmt_Updation = Convert.ToDouble(Dt1.Rows[0]["C_S_A"].ToString().Trim());
                                else
                                    CurrAmt_Updation = 0;
                            }
                            else
                            {
                                if (Dt1.Rows[0]["Sale_Conv_Rate"].ToString().Trim() != "")
                                    CurrAmt_Updation = Convert.ToDouble(Dt1.Rows[0]["Sale_Conv_Rate"].ToString().Trim());
                                else
                                    CurrAmt_Updation = 0;
                            }
                        }

                        aRoom_Amt = aRoom_Amt * CurrAmt_Updation;
                    }
                    // The line amount enters the total before tax, so items skipped for tax below
                    // still count.
                    aTotal_Amt = aTotal_Amt + aRoom_Amt;
                    aTax_Amt = 0;
                    // For other items the revenue head and outlet come from the guest item named
                    // by It_Id. They are blank when it is not found, which in turn leaves no tax
                    // structure and no tax.
                    if (aInc_Ind == 1 && aTariff_Ind == "R")
                    {
                        aRevenue_ID = aRevenue_ID;
                        aRevenue_Outlet_Id = aRevenue_Outlet_Id;
                    }
                    else
                    {
                        strSql = "SELECT REVENUE_ID, O_ID FROM FO_GUEST_ITEM WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "' AND GUEST_ITEM_ID = '" + fnSqlStr(dt.Rows[i]["It_Id"].ToString().Trim()) + "'";
                        DataTable Dt3 = objConn.GetDT(Db_Type, strSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                        aRevenue_ID = "";
                        aRevenue_Outlet_Id = "";
                        if (Dt3 != null && Dt3.Rows.Count > 0)
                        {
                            aRevenue_ID = Dt3.Rows[0]["REVENUE_ID"].ToString().Trim();
                            aRevenue_Outlet_Id = Dt3.Rows[0]["O_ID"].ToString().Trim();
                        }
                    }
                    // The tax structure follows the revenue head. The dtPckgItems row is added
                    // before any skip, so lines of 0 and untaxed lines are recorded too; the table
                    // needs these four columns in this order.
                    strSql = "SELECT TAX_STRUCTURE_ID FROM FC_REVENUE WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "' AND REVENUE_ID = '" + fnSqlStr(aRevenue_ID) + "'";
                    aTax_Structure_Id = objConn.GetStr(Db_Type, strSql, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                    // clsPackagePosting posts each item from these rows: revenue head, outlet,
                    // amount and the tax structure when tax applies.
                    if (dtPckgItems != null)
                        dtPckgItems.Rows.Add(aRevenue_ID, aRevenue_Outlet_Id, aRoom_Amt, (aBB_Incl == 1 || aBB_Incl == 2) ? "" : aTax_Structure_Id);
                    
                    // Tax is skipped when the revenue head has no tax structure, or when BB_IND is
                    // 1 or 2. continue skips only the tax, since the line amount is already in
                    // aTotal_Amt.
                    aTax_Amt = 0;
                    if (aTax_Structure_Id == "" || aTax_Structure_Id == null)
                    {
                        

                        continue;
                    }
                    if (aBB_Incl == 1)
                    {
                        continue;
                    }
                    if (aBB_Incl == 2)
                    {
                        continue;
                    }

                    // Tax is computed on the converted, rounded line amount with the item's tax
                    // structure, revenue head and outlet, and added to the running total.
                    aTax_Amt = objTaxCalc.fnTaxCalculation(Db_Type, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, "", "C", aTax_Structure_Id, aRoom_Amt,
                        aRevenue_ID, C_Ac_Dt, aRevenue_Outlet_Id, 1, C_ROOM_NO, C_REG_NO, null, 0, 0, 0, false, 0, 0, 0, "", 1, "", 1, "", 0, false, "", 0, 0, 0);
                    aTotal_Amt = aTotal_Amt + aTax_Amt;
                   
                }
            }

            // The result is the sum of all line amounts and their taxes across the item rows.
            aT_Amt = aTotal_Amt;
           
            
            return aT_Amt;
                }
        /// <summary>
        /// Returns true when the customer party vID, or failing that the guest vGstID, carries a
        /// TX_SPL_IND of Z, F or B. The indicator and company tax settings come back through the
        /// ref parameters. Tx_spl_Ind keeps the caller's value when nothing matches, so the guest
        /// check runs only if the caller passed it empty.
        /// </summary>
        public bool fnIsItSEZ(SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon,  OracleCommand OrlCmd,string vID, ref string SezTaxStructId, 
                        ref string Tx_spl_Ind, ref Int32 Alt_Tax_Appl_Ind, ref Int32 B2B_Tax_Appl_Ind,string vGstID="")
        {
            bool aRet= false ;
            string strSql = "";
            DataTable Dt;
         
            try
            {

                // Only customer parties (Party_Ty_ID 'C') with one of the three indicators match;
                // an empty vID skips this lookup.
                if (vID != "")
                {
                    strSql = "Select TX_SPL_IND from MST_Party Where Party_ID='" + fnSqlStr(vID) + "' And Company_ID='" + fnSqlStr(Company_Id.Trim()) + "' And Party_Ty_ID='C' and ( TX_SPL_IND = 'Z' or TX_SPL_IND = 'F'  or TX_SPL_IND = 'B')";
                    Dt = objConn.GetDT(Db_Type, strSql,SqlCon, SqlCmd, OrlCon, OrlCmd);
                    if (Dt.Rows.Count > 0)
                    {
                        Tx_spl_Ind = Dt.Rows[0]["TX_SPL_IND"].ToString().Trim();
                        aRet = true;
                    }
                }


                // SezTaxStructId and Alt_Tax_Appl_Ind are reset whatever the caller passed, while
                // B2B_Tax_Appl_Ind is set in both branches below.
                SezTaxStructId = "";
                Alt_Tax_Appl_Ind = 0;
                if (aRet)
                {
                    // For a matched party the company's POS_SEZ_TAX, SEZ_RT_APPL and B2B_RT_APPL
                    // are returned; ISNULL gives 0 for the two flags so Convert.ToInt32 gets a
                    // number.
                    strSql = "select POS_SEZ_TAX, ISNULL(SEZ_RT_APPL,0) AS SEZ_RT_APPL, ISNULL(B2B_RT_APPL,0) AS B2B_RT_APPL from MST_COMPANY Where Company_Id = '" + fnSqlStr(Company_Id) + "'";
                    Dt = objConn.GetDT(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                    if (Dt.Rows.Count > 0)
                    {
                        SezTaxStructId = Dt.Rows[0]["POS_SEZ_TAX"].ToString().Trim();
                        Alt_Tax_Appl_Ind = Convert.ToInt32(Dt.Rows[0]["SEZ_RT_APPL"].ToString().Trim());
                        B2B_Tax_Appl_Ind = Convert.ToInt32(Dt.Rows[0]["B2B_RT_APPL"].ToString().Trim());
                    }
                }
                else
                {
                    strSql = "select ISNULL(B2B_RT_APPL,0) AS B2B_RT_APPL from MST_COMPANY Where Company_Id = '" + fnSqlStr(Company_Id) + "'";
                    B2B_Tax_Appl_Ind = Convert.ToInt32(objConn.GetStr(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd));
                }

                // The guest fallback needs B2B_RT_APPL 1, no party indicator and a guest id. A
                // match sets aRet true, but SezTaxStructId stays empty and Alt_Tax_Appl_Ind stays
                // 0, since the company lookup above ran only for parties.
                if (B2B_Tax_Appl_Ind ==1 && Tx_spl_Ind=="" && vGstID!="")
                {
                    strSql = "Select TX_SPL_IND from FO_GUEST Where Guest_ID='" + fnSqlStr(vGstID) + "' And Company_ID='" + fnSqlStr(Company_Id) + "' and (TX_SPL_IND='Z' or TX_SPL_IND='F' or TX_SPL_IND='B')";
                    Dt = objConn.GetDT(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                    if (Dt.Rows.Count > 0)
                    {
                        Tx_spl_Ind = Dt.Rows[0]["TX_SPL_IND"].ToString().Trim();
                        aRet = true;
                    }
                }
                // Indicator B returns no SEZ tax structure, even one found for a party.
                if (Tx_spl_Ind == "B")
                {
                    SezTaxStructId = "";
                }
            }
            catch (Exception ex)
            {
                
            }
            // Any exception ends the lookups, and the method returns the aRet reached so far, with
            // the ref values set only as far as the code got.
            return aRet;
        }
        /// <summary>
        /// Returns the H_Id of guest information type pGstTy (Guest_Inform_Ty_Id 'G'), or an empty
        /// string when pGstTy is empty, no row is found or the conditions below fail.
        /// </summary>
        public string fnLoadDiplomatTaxes(SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string pGstTy)
        {
            string strSql="";
            string strH_Id = "";
            DataTable Dt;
            if (pGstTy == "")
                return ""; 
            
            strSql = "Select Tariff_Appl_Ind, Tax_Appl_Ind, H_Id From FO_Guest_Inform Where Company_ID = '" + fnSqlStr(COMPANY_ID) + "' And Guest_Inform_Ty_Id = 'G' And Guest_Inform_Id = '" +       fnSqlStr(pGstTy) + "'";
            Dt = objConn.GetDT(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (Dt.Rows.Count > 0)
            {              
                    // H_Id is returned only when Tariff_Appl_Ind is non-empty and Tax_Appl_Ind is
                    // exactly "1".
                    if (Dt.Rows[0]["Tariff_Appl_Ind"].ToString().Trim() != "")
                        if (Dt.Rows[0]["Tax_Appl_Ind"].ToString().Trim() == "1")
                            strH_Id = Dt.Rows[0]["H_Id"].ToString().Trim();               
            }
            return strH_Id;
        }
          /// <summary>
          /// Returns true only when the guest has a country of residence and it differs from the
          /// company's country. A guest without one, or one in the company's country, gives false.
          /// </summary>
          private bool fnCheckFornGst(string P_Guest_ID)
        {
            string strSQL = "";
            string strConId = "";
            string strCntryok = "";

            strSQL = "select country_id from mst_company Where Company_id ='" + fnSqlStr(Company_Id) + "'";
            strConId = objConn.GetStr(Db_Type, strSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

            Int64 guestId;
            // The guest id must parse as a 64-bit integer because it goes unquoted into the query;
            // null, empty or non-numeric ids return false without querying the guest.
            if (!Int64.TryParse(P_Guest_ID == null ? "" : P_Guest_ID.Trim(), out guestId))
            {
                return false;
            }

            strSQL = "Select cntry_res_id from FO_GUEST Where Company_Id='" + fnSqlStr(Company_Id) + "' and Guest_Id =" + guestId + " and cntry_res_id is not null";
            strCntryok = objConn.GetStr(Db_Type, strSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

            // If the company country comes back empty, any guest with a residence country counts
            // as foreign.
            if (strCntryok != "" && strCntryok != strConId)
            {
                   return true;
            }
            else
            {
               
                return false;
            }
        }
    }
}
