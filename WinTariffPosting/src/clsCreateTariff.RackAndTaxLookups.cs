/*
 * Looks up tariff and tax settings for posting room charges, working against either SQL Server
 * (Db_Type "1") or Oracle (any other value). Each method builds a query by concatenation, passes
 * every text value through fnSqlStr, and runs it on the command and connection handed in by the
 * caller, either directly or through the objConn helpers. Only the first returned row is ever
 * read. The methods depend on the shared fields Db_Type, Company_Id (COMPANY_ID in some queries)
 * and Y3_Ind. Date parameters are slash-separated month/day/year text, the same shape Account_Dt
 * returns.
 */
using System;
using System.Data;

using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Data.Common;

namespace WinTariffPosting
{
    public partial class clsCreateTariff
    {
        /// <summary>
        /// Returns true only when the tax structure's E_Id, after trimming, equals "1". An empty
        /// pTaxStId returns false without touching the database.
        /// </summary>
        private bool fncheckSlabAppl(SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string pTaxStId)
        {
            bool fncheckSlabAppl = false;
            string strQry;
            string sIndi;
            if (pTaxStId == "")
                return false;
            // ISNULL or NVL is picked by Db_Type, so a null E_Id comes back as empty text and the
            // comparison below yields false.
            strQry = "Select " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(E_Id,'') AS E_ID From FO_TAX_STRUCTURE  Where Company_ID = '" + fnSqlStr(COMPANY_ID) + "' And Tax_Struct_Id = '" + fnSqlStr(pTaxStId) + "'";
            sIndi = objConn.GetStr(Db_Type, strQry, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (sIndi.Trim() == "1")
                fncheckSlabAppl = true;

            return fncheckSlabAppl;
        }

        /// <summary>
        /// Sets the Base_Currency_Id field from the company master. It uses the class-level command
        /// and connection fields rather than parameters, so the one matching Db_Type must already
        /// be open when this runs.
        /// </summary>
        private void fnLoadBaseCurId()
        {
            string strQry;
            if (Db_Type == "1")
            {
                strQry = "Select ISNULL(Base_Currency_Id,'') AS Base_Currency_Id From MST_COMPANY Where Company_Id = '" + fnSqlStr(Company_Id) + "'";
                objSqlCmd.Connection = objSqlCon;
                objSqlCmd.CommandText = strQry;
                // Convert.ToString turns a missing row (null) or DBNull into empty text, so
                // Base_Currency_Id is never left null by this call.
                Base_Currency_Id = Convert.ToString(objSqlCmd.ExecuteScalar());
            }
            else
            {
                strQry = "Select NVL(Base_Currency_Id,'') AS Base_Currency_Id From MST_COMPANY Where Company_Id = '" + fnSqlStr(Company_Id) + "'";
                objOrlCmd.Connection = objOrlCon;
                objOrlCmd.CommandText = strQry;
                Base_Currency_Id = Convert.ToString(objOrlCmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Fills the four extra-charge ref values from FO_ROOM_TYPE_TARIFF for the given room type,
        /// rate type, currency and accounting date. A ref value is overwritten only when its column
        /// holds non-blank text, so with no matching row or a blank column the caller's value
        /// survives. The first row's DD_TY_ID may point to a different rate type, and then the
        /// charges are read from that rate type's row instead. The redirection is followed one step
        /// only.
        /// </summary>
        private void fnGetExtraRack(SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, int D2_IND, string c_Ac_Dt, string Room_Ty_Id, string Rate_Ty_Id, string C_Curr_Id, ref double Extra_Adult_Chr_Rack, ref double Extra_Child_Chr_Rack, ref double Extra_Child2_Chr_Rack, ref double Extra_Child3_Chr_Rack)
        {
            string strSql = "";
            string AL_RATETYPE = "";
            string strDate = "";
            SqlDataReader sqlReader = null;
            OracleDataReader orlReader = null;
            clsPostTariff objPostTariff = new clsPostTariff();
            objPostTariff.COMPANY_ID = Company_Id.Trim();
            objPostTariff.fnRetRateType(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, Rate_Ty_Id, ref AL_RATETYPE);

            // Builds the text key compared against FROM_DT and TO_DT. Input MM/DD/YYYY gives MMDD.
            // The comparison is textual, so the key must have the same width and order as the
            // stored values.
            string sAct = c_Ac_Dt;
            string[] xAct = sAct.Split('/');
            if (xAct.Length > 0)
                strDate = xAct[0].Trim() + xAct[1].Trim();
            // When Y3_Ind is 1, the last two digits of the year go in front: MM/DD/YYYY gives
            // YYMMDD. This needs a year part of at least four characters.
            if (Y3_Ind == 1)
            {
                if (xAct.Length > 0)
                    strDate = xAct[2].Trim().Substring(2, 2) + xAct[0].Trim() + xAct[1].Trim();
            }

            strSql = "Select DD_TY_ID,Extra_Adult, Extra_Child, E_C2 as Extra_Child2, E_C3 as Extra_Child3 ";
            strSql = strSql + "From FO_ROOM_TYPE_TARIFF ";
            // A row whose ROOM_TY_ID is a single space also matches, so a tariff stored for all
            // room types can stand in for a room-specific one.
            strSql = strSql + "Where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' and (Room_Ty_Id = '" + fnSqlStr(Room_Ty_Id) + "' OR ROOM_TY_ID = ' ') and Rate_Ty_Id = '" + fnSqlStr(Rate_Ty_Id) + "' AND CURRENCY_ID = '" + fnSqlStr(C_Curr_Id) + "' AND '" + fnSqlStr(strDate) + "' >= FROM_DT AND '" + fnSqlStr(strDate) + "' <= TO_DT";
            DataTable dtValue1 = new DataTable();
            if (Db_Type == "1")//microsoft sql
            {
                SqlCmd.CommandText = strSql;
                sqlReader = SqlCmd.ExecuteReader();
                dtValue1.Load(sqlReader);

                // The reader is closed before the same command runs again. SQL Server refuses a
                // new command on a connection that still has an open reader unless multiple active
                // result sets are enabled.
                sqlReader.Close();
                sqlReader.Dispose();
                sqlReader = null;
            }
            else
            {
                OrlCmd.CommandText = strSql;
                orlReader = OrlCmd.ExecuteReader();
                dtValue1.Load(orlReader);

                orlReader.Close();
                orlReader.Dispose();
                orlReader = null;
            }

            if (dtValue1 != null && dtValue1.Rows.Count > 0)
            {
                // When DD_TY_ID equals the requested rate type, the row holds its own charges. Any
                // other value, including empty, takes the else branch.
                if (dtValue1.Rows[0]["DD_TY_ID"].ToString().Trim() == Rate_Ty_Id)
                {
                    if (dtValue1.Rows[0]["Extra_Adult"].ToString().Trim() != "")
                        Extra_Adult_Chr_Rack = Convert.ToDouble(dtValue1.Rows[0]["Extra_Adult"].ToString().Trim());

                    if (dtValue1.Rows[0]["Extra_Child"].ToString().Trim() != "")
                        Extra_Child_Chr_Rack = Convert.ToDouble(dtValue1.Rows[0]["Extra_Child"].ToString().Trim());

                    if (dtValue1.Rows[0]["Extra_Child2"].ToString().Trim() != "")
                        Extra_Child2_Chr_Rack = Convert.ToDouble(dtValue1.Rows[0]["Extra_Child2"].ToString().Trim());

                    if (dtValue1.Rows[0]["Extra_Child3"].ToString().Trim() != "")
                        Extra_Child3_Chr_Rack = Convert.ToDouble(dtValue1.Rows[0]["Extra_Child3"].ToString().Trim());
                }
                else
                {
                    // The lookup is repeated with DD_TY_ID as the rate type, keeping the room,
                    // currency and date filters. If that finds nothing, the ref values stay as
                    // they came in.
                    objPostTariff.fnRetRateType(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, dtValue1.Rows[0]["DD_TY_ID"].ToString().Trim(), ref AL_RATETYPE);
                    strSql = "Select DD_TY_ID,Extra_Adult, Extra_Child, E_C2 as Extra_Child2, E_C3 as Extra_Child3 ";
                    strSql = strSql + "From FO_ROOM_TYPE_TARIFF ";
                    strSql = strSql + "Where Company_Id = '" + fnSqlStr(COMPANY_ID) + "' and (Room_Ty_Id = '" + fnSqlStr(Room_Ty_Id) + "' OR ROOM_TY_ID = ' ') and Rate_Ty_Id = '" + fnSqlStr(dtValue1.Rows[0]["DD_TY_ID"].ToString().Trim()) + "' AND CURRENCY_ID = '" + fnSqlStr(C_Curr_Id) + "' AND '" + fnSqlStr(strDate) + "' >= FROM_DT AND '" + fnSqlStr(strDate) + "' <= TO_DT";
                    DataTable dtValue2 = new DataTable();
                    if (Db_Type == "1")//microsoft sql
                    {
                        SqlCmd.CommandText = strSql;
                        sqlReader = SqlCmd.ExecuteReader();
                        dtValue2.Load(sqlReader);

                        sqlReader.Close();
                        sqlReader.Dispose();
                        sqlReader = null;
                    }
                    else
                    {
                        OrlCmd.CommandText = strSql;
                        orlReader = OrlCmd.ExecuteReader();
                        dtValue2.Load(orlReader);

                        orlReader.Close();
                        orlReader.Dispose();
                        orlReader = null;
                    }

                    if (dtValue2 != null && dtValue2.Rows.Count > 0)
                    {
                        if (dtValue2.Rows[0]["Extra_Adult"].ToString().Trim() != "")
                            Extra_Adult_Chr_Rack = Convert.ToDouble(dtValue2.Rows[0]["Extra_Adult"].ToString().Trim());

                        if (dtValue2.Rows[0]["Extra_Child"].ToString().Trim() != "")
                            Extra_Child_Chr_Rack = Convert.ToDouble(dtValue2.Rows[0]["Extra_Child"].ToString().Trim());

                        if (dtValue2.Rows[0]["Extra_Child2"].ToString().Trim() != "")
                            Extra_Child2_Chr_Rack = Convert.ToDouble(dtValue2.Rows[0]["Extra_Child2"].ToString().Trim());

                        if (dtValue2.Rows[0]["Extra_Child3"].ToString().Trim() != "")
                            Extra_Child3_Chr_Rack = Convert.ToDouble(dtValue2.Rows[0]["Extra_Child3"].ToString().Trim());
                    }
                }
            }
        }

        /// <summary>
        /// Sets Chr_Rack_Rate to the rack tariff for occupancy T_Occup_For (1 to 4, or 1 to 6 when
        /// D21_Ind is 1). The tariff comes from the rate type named by DD_TY_ID on the exact room
        /// type's row. It returns false, leaving Chr_Rack_Rate untouched, when that row is missing
        /// or its DD_TY_ID is blank. Otherwise it returns true.
        /// </summary>
        private bool fnGetUpgradeRmTyRack(SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, int D2_IND, string c_Ac_Dt, string Room_Ty_Id, string Rate_Ty_Id, string C_Curr_Id, int T_Occup_For, ref double Chr_Rack_Rate, int D21_Ind = 0)
        {
            bool fnGetUpgradeRmTyRack = false;
            string strQry = "";
            string AL_RATETYPE = "";
            string strDate = "";
            string bkRateTy = "";

            SqlDataReader sqlReader;
            OracleDataReader orlReader;

            clsPostTariff objPostTariff = new clsPostTariff();
            objPostTariff.COMPANY_ID = Company_Id.Trim();
            objPostTariff.fnRetRateType(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, Rate_Ty_Id, ref AL_RATETYPE);

            string sAct = c_Ac_Dt;
            string[] xAct = sAct.Split('/');
            if (xAct.Length > 0)
                strDate = xAct[0].Trim() + xAct[1].Trim();
            if (Y3_Ind == 1)
            {
                if (xAct.Length > 0)
                    strDate = xAct[2].Trim().Substring(2, 2) + xAct[0].Trim() + xAct[1].Trim();
            }

            // Unlike the tariff query below, this first step matches the room type exactly; a
            // blank-room row is not accepted here.
            strQry = "Select DD_TY_ID FROM FO_ROOM_TYPE_TARIFF Where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' And Room_Ty_Id = '" + fnSqlStr(Room_Ty_Id) + "' And Rate_Ty_Id = '" + fnSqlStr(Rate_Ty_Id) + "' And Currency_Id = '" + fnSqlStr(C_Curr_Id) + "' And '" + fnSqlStr(strDate) + "' >= FROM_DT And '" + fnSqlStr(strDate) + "' <= TO_DT";

            DataTable dtRate = new DataTable();
            if (Db_Type == "1")//microsoft sql
            {
                SqlCmd.CommandText = strQry;
                sqlReader = SqlCmd.ExecuteReader();
                dtRate.Load(sqlReader);

                sqlReader.Close();
                sqlReader.Dispose();
                sqlReader = null;
            }
            else
            {
                OrlCmd.CommandText = strQry;
                orlReader = OrlCmd.ExecuteReader();
                dtRate.Load(orlReader);

                orlReader.Close();
                orlReader.Dispose();
                orlReader = null;
            }

            if (dtRate != null && dtRate.Rows.Count > 0)
            {
                bkRateTy = dtRate.Rows[0]["DD_TY_ID"].ToString().Trim();
            }
            // No row or a blank DD_TY_ID ends the method here, still returning false.
            if (bkRateTy == "")
                return fnGetUpgradeRmTyRack;

            strQry = "Select TAR_SINGLE AS TARIFF_SINGLE, TAR_DOUBLE AS TARIFF_DOUBLE, TAR_TRIPLE AS Tariff_Triple, TAR_QUADR AS Tariff_Quadruple";
            // The fifth- and sixth-occupancy columns are selected only when D21_Ind is 1, because
            // the switch reads them only in that case.
            if (D21_Ind == 1)
            {
                strQry = strQry + " , TAR_QUIN, TAR_HEX";
            }
            strQry = strQry + " From FO_ROOM_TYPE_TARIFF ";
            strQry = strQry + "Where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' and (Room_Ty_Id = '" + fnSqlStr(Room_Ty_Id) + "' OR ROOM_TY_ID = ' ') and Rate_Ty_Id = '" + fnSqlStr(bkRateTy) + "' AND CURRENCY_ID = '" + fnSqlStr(C_Curr_Id) + "' AND '" + fnSqlStr(strDate) + "' >= FROM_DT AND '" + fnSqlStr(strDate) + "' <= TO_DT";
            DataTable dtValue = objConn.GetDT(Db_Type, strQry, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (dtValue != null && dtValue.Rows.Count > 0)
            {
                if (D21_Ind == 1)
                {
                    // An occupancy outside the handled cases, or a blank column, leaves
                    // Chr_Rack_Rate unchanged. For example, T_Occup_For 5 with D21_Ind 0 matches
                    // no case.
                    switch (T_Occup_For)
                    {
                        case 1:
                            if (dtValue.Rows[0]["TARIFF_SINGLE"].ToString().Trim() != "")
                                Chr_Rack_Rate = Convert.ToDouble(dtValue.Rows[0]["TARIFF_SINGLE"].ToString().Trim());
                            break;
                        case 2:
                            if (dtValue.Rows[0]["TARIFF_DOUBLE"].ToString().Trim() != "")
                                Chr_Rack_Rate = Convert.ToDouble(dtValue.Rows[0]["TARIFF_DOUBLE"].ToString().Trim());
                            break;
                        case 3:
                            if (dtValue.Rows[0]["Tariff_Triple"].ToString().Trim() != "")
                                Chr_Rack_Rate = Convert.ToDouble(dtValue.Rows[0]["Tariff_Triple"].ToString().Trim());
                            break;
                        case 4:
                            if (dtValue.Rows[0]["Tariff_Quadruple"].ToString().Trim() != "")
                                Chr_Rack_Rate = Convert.ToDouble(dtValue.Rows[0]["Tariff_Quadruple"].ToString().Trim());
                            break;
                        case 5:
                            if (dtValue.Rows[0]["TAR_QUIN"].ToString().Trim() != "")
                                Chr_Rack_Rate = Convert.ToDouble(dtValue.Rows[0]["TAR_QUIN"].ToString().Trim());
                            break;
                        case 6:
                            if (dtValue.Rows[0]["TAR_HEX"].ToString().Trim() != "")
                                Chr_Rack_Rate = Convert.ToDouble(dtValue.Rows[0]["TAR_HEX"].ToString().Trim());
                            break;
                    }
                }
                else
                {
                    switch (T_Occup_For)
                    {
                        case 1:
                            if (dtValue.Rows[0]["TARIFF_SINGLE"].ToString().Trim() != "")
                                Chr_Rack_Rate = Convert.ToDouble(dtValue.Rows[0]["TARIFF_SINGLE"].ToString().Trim());
                            break;
                        case 2:
                            if (dtValue.Rows[0]["TARIFF_DOUBLE"].ToString().Trim() != "")
                                Chr_Rack_Rate = Convert.ToDouble(dtValue.Rows[0]["TARIFF_DOUBLE"].ToString().Trim());
                            break;
                        case 3:
                            if (dtValue.Rows[0]["Tariff_Triple"].ToString().Trim() != "")
                                Chr_Rack_Rate = Convert.ToDouble(dtValue.Rows[0]["Tariff_Triple"].ToString().Trim());
                            break;
                        case 4:
                            if (dtValue.Rows[0]["Tariff_Quadruple"].ToString().Trim() != "")
                                Chr_Rack_Rate = Convert.ToDouble(dtValue.Rows[0]["Tariff_Quadruple"].ToString().Trim());
                            break;
                    }
                }
            }
            // True is returned once DD_TY_ID was found, even when the tariff query returned no row
            // and the rate was left as it came in.
            fnGetUpgradeRmTyRack = true;
            return fnGetUpgradeRmTyRack;
        }

        /// <summary>
        /// Returns the current accounting date from FO_Control as MM/DD/YYYY text. When Audit_Ind
        /// is "5" the stored date is returned as it is. When it is "1" the day after the stored
        /// date is returned. Any other value, or no control row, returns empty text.
        /// </summary>
        public string Account_Dt(SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd)
        {
            string strQry = "";
            DataTable dtCurDate = new DataTable();
            string Cur_Dt = "";
            SqlDataReader sqlReader;
            OracleDataReader orlReader;
            if (Db_Type == "1")
            {
                // Style 101 formats the date as mm/dd/yyyy, the same layout as the Oracle TO_CHAR
                // branch, so both databases hand back identical text.
                strQry = " Select convert(varchar,Cur_Dt,101) as Cur_Dt, Audit_Ind From FO_Control Where Company_Id = '" + fnSqlStr(Company_Id) + "'";
                SqlCmd.CommandText = strQry;
                sqlReader = SqlCmd.ExecuteReader();
                dtCurDate.Load(sqlReader);

                sqlReader.Close();
                sqlReader.Dispose();
                sqlReader = null;
            }
            else
            {
                strQry = " Select TO_CHAR(Cur_Dt,'MM/DD/YYYY') as Cur_Dt, Audit_Ind From FO_Control Where Company_Id = '" + fnSqlStr(Company_Id) + "'";
                OrlCmd.CommandText = strQry;
                orlReader = OrlCmd.ExecuteReader();
                dtCurDate.Load(orlReader);

                orlReader.Close();
                orlReader.Dispose();
                orlReader = null;
            }


            if (dtCurDate != null && dtCurDate.Rows.Count > 0)
            {
                // Audit_Ind is compared as trimmed text, so a numeric column read as "5" or "1"
                // matches while other values fall through to the empty result.
                if (dtCurDate.Rows[0]["Audit_Ind"].ToString().Trim() == "5")
                    Cur_Dt = dtCurDate.Rows[0]["Cur_Dt"].ToString().Trim();
                else
                {
                    // The day is added in the database, not in C#, so month and year rollover
                    // follow the database's date arithmetic.
                    if (dtCurDate.Rows[0]["Audit_Ind"].ToString().Trim() == "1")
                    {
                        Cur_Dt = dtCurDate.Rows[0]["Cur_Dt"].ToString().Trim();
                        if (Db_Type == "1")
                        {
                            strQry = "SELECT CONVERT(VARCHAR(10), DATEADD(DAY,1,'" + fnSqlStr(Cur_Dt) + "'),101) AS CURDT";
                            SqlCmd.CommandText = strQry;
                            Cur_Dt = Convert.ToString(SqlCmd.ExecuteScalar());
                        }
                        else
                        {
                            // Adding 1 to an Oracle DATE adds one day. The result is converted to
                            // text as mm/dd/yyyy.
                            strQry = "SELECT TO_CHAR(TO_DATE('" + fnSqlStr(Cur_Dt) + "','MM/DD/YYYY') + 1,'MM/DD/YYYY') AS CURDT FROM DUAL";
                            OrlCmd.CommandText = strQry;
                            Cur_Dt = Convert.ToString(OrlCmd.ExecuteScalar());
                        }
                    }
                }
            }
            return Cur_Dt;
        }

        /// <summary>
        /// Returns the number of days in the month of a slash-separated M/D/YYYY string, read from
        /// the first part (month) and the third part (year). Month text is compared without
        /// padding, so only "1" to "12" are recognised, and any other month text returns 0.
        /// </summary>
        private int fnRetNoofDays(string C_Date)
        {
            string xmm = "";
            string xyr = "";
            long yyyy = 0;
            int lastDate = 0;

            string sAct = C_Date;
            string[] xAct = sAct.Split('/');
            if (xAct.Length > 1)
            {
                xmm = xAct[0].Trim();
                xyr = xAct[2].Trim();
            }
            if (xyr != "")
                yyyy = Convert.ToInt64(xyr);
            // Months are grouped by length: 31 days for 1, 3, 5, 7, 8, 10 and 12, 30 days for 4,
            // 6, 9 and 11, and February is decided by the year below.
            if (xmm == "1" || xmm == "3" || xmm == "5" || xmm == "7" || xmm == "8" || xmm == "10" || xmm == "12")
                lastDate = 31;
            else
            {
                if (xmm == "4" || xmm == "6" || xmm == "9" || xmm == "11")
                    lastDate = 30;
                else
                {
                    if (xmm == "2")
                    {
                        // February gets 29 when any of the three divisibility tests on the year
                        // holds, otherwise 28. For example, year 2023 fails all three and gives
                        // 28.
                        if (yyyy % 4 == 0 || yyyy % 400 == 0 || yyyy % 100 == 0)
                            lastDate = 29;
                        else
                            lastDate = 28;
                    }
                }
            }
            return lastDate;
        }

        /// <summary>
        /// Returns A5_id from the first FO_ROOM_TYPE_TARIFF row for the room type, rate type and
        /// currency, with no date filter. It also returns A6_id through Plan_Incsv_Tax. Either
        /// value is 0 when there is no row or the column is blank; non-numeric text makes
        /// Convert.ToInt32 throw.
        /// </summary>
        public int fnGetTariffInclusiveInd(SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string Room_Ty_Id, string Rate_Ty_Id, string Currency_Id, ref int Plan_Incsv_Tax)
        {
            string strQry = "";
            int iTmpInd = 0;
            int iInd = 0;
            string rtCat = "";

            DataTable dtValue;
            strQry = "Select Rate_Cat From FO_ROOM_RATE_TYPE Where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' And Rate_Ty_Id = '" + fnSqlStr(Rate_Ty_Id) + "'";
            rtCat = objConn.GetStr(Db_Type, strQry, SqlCon, SqlCmd, OrlCon, OrlCmd);
            strQry = "Select A5_id, A6_id From FO_ROOM_TYPE_TARIFF WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "'  AND ROOM_TY_ID = '" + fnSqlStr(Room_Ty_Id) + "' AND RATE_TY_ID = '" + fnSqlStr(Rate_Ty_Id) + "' AND CURRENCY_ID = '" + fnSqlStr(Currency_Id) + "'";
            dtValue = objConn.GetDT(Db_Type, strQry, SqlCon, SqlCmd, OrlCon, OrlCmd);
            // Plan_Incsv_Tax is reset before the lookup, so the caller never gets back a value it
            // passed in.
            Plan_Incsv_Tax = 0;
            if (dtValue != null && dtValue.Rows.Count > 0)
            {
                if (dtValue.Rows[0]["A5_id"].ToString().Trim() != "")
                    iTmpInd = Convert.ToInt32(dtValue.Rows[0]["A5_id"].ToString().Trim());

                if (dtValue.Rows[0]["A6_id"].ToString().Trim() != "")
                    Plan_Incsv_Tax = Convert.ToInt32(dtValue.Rows[0]["A6_id"].ToString().Trim());
            }
            iInd = iTmpInd;
            return iInd;
        }

        /// <summary>
        /// Returns A_IND for the room type, rate type and currency, or 0 when no row exists or the
        /// value is blank. The table is chosen by the rate type's Rate_Cat.
        /// </summary>
        private int fnGetPlanInclusiveInd(SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string Room_Ty_Id, string Rate_Ty_Id, string Currency_Id)
        {
            string strQry = "";
            int iTmpInd = 0;
            string rtCat = "";
            int iInd = 0;
            DataTable dtValue;

            strQry = "Select Rate_Cat From FO_ROOM_RATE_TYPE Where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' And Rate_Ty_Id = '" + fnSqlStr(Rate_Ty_Id) + "'";
            rtCat = objConn.GetStr(Db_Type, strQry, SqlCon, SqlCmd, OrlCon, OrlCmd);

            // Rate category "V" reads AAFO0M0005, whose key columns are RM_TY, RT_TY and CR_ID.
            // Any other category, including a missing one, reads FO_ROOM_TYPE_TARIFF.
            if (rtCat.Trim() == "V")
            {
                strQry = "Select A_IND From AAFO0M0005 WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "' AND RM_TY = '" + fnSqlStr(Room_Ty_Id) + "' AND RT_TY = '" + fnSqlStr(Rate_Ty_Id) + "' AND CR_ID = '" + fnSqlStr(Currency_Id) + "'";
            }
            else
            {
                strQry = "Select A_IND From FO_ROOM_TYPE_TARIFF WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "'  AND ROOM_TY_ID = '" + fnSqlStr(Room_Ty_Id) + "' AND RATE_TY_ID  = '" + fnSqlStr(Rate_Ty_Id) + "' AND CURRENCY_ID = '" + fnSqlStr(Currency_Id) + "'";
            }
            dtValue = objConn.GetDT(Db_Type, strQry, SqlCon, SqlCmd, OrlCon, OrlCmd);

            if (dtValue != null && dtValue.Rows.Count > 0)
            {
                if (dtValue.Rows[0]["A_IND"].ToString().Trim() != "")
                    iTmpInd = Convert.ToInt32(dtValue.Rows[0]["A_IND"].ToString().Trim());
            }
            iInd = iTmpInd;
            return iInd;
        }

        /// <summary>
        /// Returns true when the guest type 'G' record for pGstTy has any non-blank
        /// Tariff_Appl_Ind. An empty pGstTy, a missing record or a blank indicator returns false.
        /// </summary>
        private bool fnCheckComplimentary(SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string pGstTy)
        {
            bool fnCheckComplimentary = false;
            string strQry = "";
            DataTable dtValue;

            if (pGstTy == "")
                return (fnCheckComplimentary = false);

            strQry = "Select Tariff_Appl_Ind, Tax_Appl_Ind From FO_Guest_Inform Where Company_ID = '" + fnSqlStr(Company_Id.Trim()) + "' And Guest_Inform_Ty_Id = 'G' And Guest_Inform_Id = '" + fnSqlStr(pGstTy) + "'";
            dtValue = objConn.GetDT(Db_Type, strQry, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (dtValue != null && dtValue.Rows.Count > 0)
            {
                // Only presence is tested, so any non-blank text, "0" included, makes the result
                // true.
                if (dtValue.Rows[0]["Tariff_Appl_Ind"].ToString().Trim() != "")
                    fnCheckComplimentary = true;
                else
                    fnCheckComplimentary = false;
            }
            return fnCheckComplimentary;
        }

        /// <summary>
        /// Returns true only when the first non-null b_ind for the tax structure equals "1". No
        /// target row, or any other value, returns false.
        /// </summary>
        private bool fnConsiderRackRateForTaxCalculation(SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string pTaxStructId)
        {
            bool fnConsiderRackRateForTaxCalculation = false;
            string strQry = "";
            DataTable dtbRack = new DataTable();

            // Null b_ind rows are filtered out in SQL, so the first row read always carries a
            // value.
            strQry = "select b_ind from fo_tax_structure_target where company_id = '" + fnSqlStr(Company_Id.Trim()) + "' and tax_struct_id = '" + fnSqlStr(pTaxStructId) + "' and b_ind is not null";
            dtbRack = objConn.GetDT(Db_Type, strQry, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (dtbRack != null && dtbRack.Rows.Count > 0)
            {
                if (dtbRack.Rows[0]["b_ind"].ToString().Trim() == "1")
                    fnConsiderRackRateForTaxCalculation = true;
            }
            return fnConsiderRackRateForTaxCalculation;
        }

        /// <summary>
        /// Returns true when FO_ROOM_TAX has at least one tax applied to rooms (Room_Extra_Ind 'R'
        /// or 'B') that also meets the extra condition chosen by bRRTchk.
        /// </summary>
        private bool fnCheckTaxSlabInd(SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, bool bRRTchk)
        {
            string strQry = "";
            bool fnCheckTaxSlabInd = false;
            strQry = "Select Count(*) As TotCnt From FO_ROOM_TAX Where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' And (Room_Extra_Ind = 'R' Or Room_Extra_Ind = 'B')";
            // With bRRTchk true the count is limited to taxes whose Target_Tax_Id is 'RRT'; with
            // it false, to taxes whose Tax_Slab_Ind is 1.
            if (bRRTchk == true)
                strQry = strQry + " and Target_Tax_Id = 'RRT'";
            else
                strQry = strQry + " and Tax_Slab_Ind = 1";

            DataTable dtbData = objConn.GetDT(Db_Type, strQry, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (dtbData != null && dtbData.Rows.Count > 0)
            {
                if (dtbData.Rows[0]["TotCnt"].ToString().Trim() != "")
                {
                    if (Convert.ToInt64(dtbData.Rows[0]["TotCnt"].ToString().Trim()) > 0)
                        fnCheckTaxSlabInd = true;
                }
            }
            return fnCheckTaxSlabInd;
        }

        /// <summary>
        /// Returns the Bs value stored in FO_BS_CHK for the registration and guest serial number.
        /// It returns 1 when there is no row or the value is blank.
        /// </summary>
        private int fnRetSplitNo(SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, long pRegNo, int GSNO)
        {
            int fnRetSplitNo = 1;
            string strQry = "";
            DataTable dtbBs = new DataTable();

            // The two numbers are appended without quotes, as numeric literals. Only Company_Id
            // needs escaping here.
            strQry = "Select Bs from FO_BS_CHK Where Company_Id ='" + fnSqlStr(Company_Id.Trim()) + "' and Reg_No=" + pRegNo + " and G_Ty='G' and G_Sno=" + GSNO;
            dtbBs = objConn.GetDT(Db_Type, strQry, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (dtbBs != null && dtbBs.Rows.Count > 0)
            {
                if (dtbBs.Rows[0]["Bs"].ToString().Trim() != "")
                    fnRetSplitNo = Convert.ToInt32(dtbBs.Rows[0]["Bs"].ToString().Trim());
            }
            return fnRetSplitNo;
        }

        /// <summary>
        /// The Db_Type parameter hides the class field, so the caller's argument, not the field,
        /// picks the ISNULL or NVL form and the database passed to GetStr.
        /// </summary>
        public int fnGetGSTApp(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string TaxId)
        {
            string strQuery, validate;
            // ISNULL on SQL Server, NVL on Oracle. An empty result is treated as 0 before conversion, so a
            // missing tax returns 0.
            strQuery = "select " + (Db_Type == "1" ? "ISNULL" : "NVL") + "(gst_app_ind,0) from fo_tax where company_id='" + fnSqlStr(Company_Id) + "' and tax_id='" + fnSqlStr(TaxId) + "'";
            validate = objConn.GetStr(Db_Type, strQuery, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (validate == "")
                validate = "0";
            // Convert.ToInt16 accepts only whole-number text within the Int16 range. Anything else
            // throws instead of returning a default.
            return Convert.ToInt16(validate);
        }

        /// <summary>
        /// Doubles each single quote so a value stays inside its quoted SQL literal; for example,
        /// a'b becomes a''b. A null input returns null, which string concatenation in the callers
        /// turns into empty text.
        /// </summary>
        private static string fnSqlStr(string pValue)
        {
            if (pValue == null)
                return null;
            return pValue.Replace("'", "''");
        }
    }
}
