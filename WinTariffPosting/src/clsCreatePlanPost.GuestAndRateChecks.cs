/*
 * Helpers for plan posting that look up per-guest and per-tariff settings: the split number, the
 * inclusive and A6_id indicators, complimentary or house-use status, whether a weekday tariff
 * applies, and the rate category. Each builds SQL text scoped to the shared Company_Id, escaping
 * quoted values with fnSqlStr. Queries run either through objConn.GetDT/GetStr or directly on the
 * shared objSqlCmd or objOrlCmd, with Db_Type "1" choosing SqlClient and any other value choosing
 * OracleClient. Because the command objects are shared, each method overwrites CommandText and
 * closes its reader before returning.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;

namespace WinTariffPosting
{
    public partial class clsCreatePlanPost
    {
        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, so O'Neil
        /// becomes O''Neil. Null is returned as null, which string concatenation then writes as
        /// nothing, giving ''.
        /// </summary>
        static string fnSqlStr(string pValue)
        {
            return pValue == null ? null : pValue.Replace("'", "''");
        }

        /// <summary>
        /// Reads the Bs column from FO_BS_CHK for a guest ('G') row identified by registration
        /// number and guest serial number.
        /// </summary>
        int fnRetSplitNo(Int64 pRegNo, int GSNO)
        {
            // Defaults to 1 and stays 1 when no row exists or Bs is blank.
            int fnRetSplitNo = 1;
            String lstrQry;
            DataTable ldsTbl;

            lstrQry = "Select Bs from FO_BS_CHK Where Company_Id ='" + fnSqlStr(Company_Id.Trim()) + "' and Reg_No=" + pRegNo + " and G_Ty='G' and G_Sno=" + GSNO + "";
            ldsTbl = objConn.GetDT(Db_Type, lstrQry, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
            if (ldsTbl != null && ldsTbl.Rows.Count > 0)
            {
                // Convert.ToInt32 throws if Bs holds non-numeric text, so only blank values fall
                // back to the default.
                if (ldsTbl.Rows[0]["Bs"].ToString().Trim() != "") fnRetSplitNo = Convert.ToInt32(ldsTbl.Rows[0]["Bs"].ToString().Trim());
            }

            return fnRetSplitNo;
        }

        /// <summary>
        /// Returns the A_IND value for a room type, rate type and currency, or 0 when no tariff row
        /// exists or the value is blank. The rate type's category picks which table is read.
        /// </summary>
        int fnGetPlanInclusiveInd(string Room_Ty_Id, string Rate_Ty_Id, string Currency_Id)
        {
            string Qry = "";
            int Retvalue = 0;
            int A_IND = 0;
            DataTable ldstbl;
            string lstrRateCat = "";

            Qry = "Select Rate_Cat From FO_ROOM_RATE_TYPE Where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' And Rate_Ty_Id = '" + fnSqlStr(Rate_Ty_Id) + "'";
            lstrRateCat = objConn.GetStr(Db_Type, Qry, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

            // Category "V" reads AAFO0M0005, whose columns RM_TY, RT_TY and CR_ID take the same
            // three keys. Every other category, including a missing one, reads
            // FO_ROOM_TYPE_TARIFF.
            if (lstrRateCat.Trim() == "V")
            {
                Qry = "Select A_IND From AAFO0M0005 WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "' AND RM_TY = '" + fnSqlStr(Room_Ty_Id) + "' AND RT_TY = '" + fnSqlStr(Rate_Ty_Id) + "' AND CR_ID = '" + fnSqlStr(Currency_Id) + "'";
            }
            else
            {
                Qry = "Select A_IND From FO_ROOM_TYPE_TARIFF WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "'  AND ROOM_TY_ID = '" + fnSqlStr(Room_Ty_Id) + "' AND RATE_TY_ID  = '" + fnSqlStr(Rate_Ty_Id) + "' AND CURRENCY_ID = '" + fnSqlStr(Currency_Id) + "'";
            }
            ldstbl = objConn.GetDT(Db_Type, Qry, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
            if (ldstbl != null && ldstbl.Rows.Count > 0)
            {
                if (ldstbl.Rows[0]["A_IND"].ToString().Trim() != "") A_IND = Convert.ToInt32(ldstbl.Rows[0]["A_IND"].ToString().Trim());
            }
            Retvalue = A_IND;

            return Retvalue;
        }

        /// <summary>
        /// True when the guest-inform id is a guest type with Tariff_Appl_Ind = 1 and no tax
        /// indicator. fnCheckIsItHouseUse asks the same but with Tax_appl_ind = 1, so one id can
        /// never satisfy both.
        /// </summary>
        bool fnCheckIsItCompliment(string pID)
        {
            bool RetVal = false;

            String Qry;

            SqlDataReader objSqlRdr = null;
            OracleDataReader objOrlRdr = null;

            DataTable DTBL = null;

            Qry = "Select Guest_Inform_Id From FO_Guest_Inform Where Company_ID = '" + fnSqlStr(Company_Id.Trim()) + "' " +
                "And Guest_Inform_Ty_Id = 'G' And Tariff_Appl_Ind = 1 And Tax_appl_ind is null And Guest_Inform_Id ='" + fnSqlStr(pID) + "'";

            DTBL = new DataTable();

            if (Db_Type == "1")
            {
                objSqlCmd.CommandText = Qry;
                objSqlRdr = objSqlCmd.ExecuteReader();

                DTBL.Load(objSqlRdr);

                // The reader is closed right after loading, so the shared command's connection is
                // free for the next query, which cannot run while a reader is still open on it.
                objSqlRdr.Close();
                objSqlRdr.Dispose();
                objSqlRdr = null;
            }
            else
            {
                objOrlCmd.CommandText = Qry;
                objOrlRdr = objOrlCmd.ExecuteReader();

                DTBL.Load(objOrlRdr);

                objOrlRdr.Close();
                objOrlRdr.Dispose();
                objOrlRdr = null;
            }

            if (DTBL != null && DTBL.Rows.Count > 0)
            {
                RetVal = true;
            }

            return RetVal;
        }

        /// <summary>
        /// True when the guest-inform id is a guest type with both Tariff_Appl_Ind and Tax_appl_ind
        /// set to 1. It reuses the same shared command and close-after-load steps as
        /// fnCheckIsItCompliment.
        /// </summary>
        bool fnCheckIsItHouseUse(string pID)
        {
            bool RetVal = false;

            String Qry;

            SqlDataReader objSqlRdr = null;
            OracleDataReader objOrlRdr = null;

            DataTable DTBL = null;

            Qry = "Select Guest_Inform_Id From FO_Guest_Inform Where Company_ID = '" + fnSqlStr(Company_Id.Trim()) + "' " +
                "And Guest_Inform_Ty_Id = 'G' And Tariff_Appl_Ind = 1 And Tax_appl_ind = 1 And Guest_Inform_Id ='" + fnSqlStr(pID) + "'";

            DTBL = new DataTable();

            if (Db_Type == "1")
            {
                objSqlCmd.CommandText = Qry;
                objSqlRdr = objSqlCmd.ExecuteReader();

                DTBL.Load(objSqlRdr);

                objSqlRdr.Close();
                objSqlRdr.Dispose();
                objSqlRdr = null;
            }
            else
            {
                objOrlCmd.CommandText = Qry;
                objOrlRdr = objOrlCmd.ExecuteReader();

                DTBL.Load(objOrlRdr);

                objOrlRdr.Close();
                objOrlRdr.Dispose();
                objOrlRdr = null;
            }

            if (DTBL != null && DTBL.Rows.Count > 0)
            {
                RetVal = true;
            }
            return RetVal;
        }

        /// <summary>
        /// Decides whether the weekday tariff applies on the account date. It first gets a
        /// three-letter English day name from the database, then finds a tariff row flagged W_IND =
        /// 1 whose date window holds the date, and checks that day's W_ flag.
        /// </summary>
        bool fnChkWeekEndTariffAppl(string pRoom_Ty_Id, string pCurrencyId, string pRate_Ty_Id, string c_Ac_Dt)
        {
            bool RetValue = false;

            String Qry;

            SqlDataReader obSqlRdr = null;
            OracleDataReader obOrlRdr = null;

            String c_dt = "";
            String c_day = "";
            string[] arrdate;


            arrdate = c_Ac_Dt.Split('/');
            // The account date is month/day/year, so "12/25/2023" gives c_dt "1225", month before
            // day, to compare against FROM_DT and TO_DT.
            if (arrdate.Length > 0) c_dt = arrdate[0].Trim() + arrdate[1].Trim();
            if (Y3_IND == 1)
            {
                // With Y3_IND set to 1, the two-digit year is put in front, so "12/25/2023"
                // becomes "231225". The year part must have at least four characters here.
                if (arrdate.Length > 0) c_dt = arrdate[2].Trim().Substring(2, 2) + arrdate[0].Trim() + arrdate[1].Trim();
            }

            // SQL Server reads the raw account date text under the session's date and language
            // settings. DATENAME is cut to three letters, so Monday gives Mon.
            Qry = "SELECT LEFT(DATENAME(WEEKDAY,'" + fnSqlStr(c_Ac_Dt) + "'),3) AS DATNM";

            DataTable DTBL = new DataTable();

            if (Db_Type == "1")
            {
                objSqlCmd.CommandText = Qry;
                obSqlRdr = objSqlCmd.ExecuteReader();
                DTBL.Load(obSqlRdr);
                obSqlRdr.Close();
                obSqlRdr.Dispose();
                obSqlRdr = null;
            }
            else
            {
                // Oracle parses the bound value as MM/DD/YYYY and forces English day names, so the
                // result matches the MON to SUN checks below.
                Qry = "SELECT SUBSTR(TO_CHAR(TO_DATE(:AC_DT,'MM/DD/YYYY'),'DY','NLS_DATE_LANGUAGE=ENGLISH'),1,3) AS DATNM FROM DUAL";
                objOrlCmd.CommandText = Qry;
                objOrlCmd.Parameters.Add("AC_DT", OracleType.VarChar).Value = c_Ac_Dt;
                obOrlRdr = objOrlCmd.ExecuteReader();
                DTBL.Load(obOrlRdr);
                // The parameter is cleared so AC_DT does not stay attached to the shared command
                // when the tariff query and later queries run on it.
                objOrlCmd.Parameters.Clear();
                obOrlRdr.Close();
                obOrlRdr.Dispose();
                obOrlRdr = null;
            }

            if (DTBL != null && DTBL.Rows.Count > 0)
            {

                c_day = DTBL.Rows[0]["DATNM"].ToString().Trim();

            }

            // FROM_DT and TO_DT are compared as text against c_dt, which is built from the date
            // parts as written with no padding. So "1/5/2023" gives "15", not "0105". A row only
            // qualifies when at least one W_Adl column is filled.
            Qry = "Select W_1,W_2,W_3,W_4,W_5,W_6,W_7 " +
            "FROM FO_ROOM_TYPE_TARIFF " +
            "WHERE Company_Id ='" + fnSqlStr(Company_Id.Trim()) + "' and Room_Ty_Id ='" + fnSqlStr(pRoom_Ty_Id) + "' " +
            "and Currency_Id ='" + fnSqlStr(pCurrencyId) + "' and Rate_Ty_Id ='" + fnSqlStr(pRate_Ty_Id) + "' and W_IND = 1 " +
            "and '" + fnSqlStr(c_dt) + "' >= FROM_DT and '" + fnSqlStr(c_dt) + "' <= TO_DT " +
            "and  (W_Adl1 is not null Or W_Adl2 is not null Or W_Adl3 is not null Or W_Adl4 is not null )";

            DataTable Ldt = new DataTable();

            if (Db_Type == "1")
            {
                objSqlCmd.CommandText = Qry;
                obSqlRdr = objSqlCmd.ExecuteReader();
                Ldt.Load(obSqlRdr);
                obSqlRdr.Close();
                obSqlRdr.Dispose();
                obSqlRdr = null;
            }
            else
            {
                objOrlCmd.CommandText = Qry;
                obOrlRdr = objOrlCmd.ExecuteReader();
                Ldt.Load(obOrlRdr);
                obOrlRdr.Close();
                obOrlRdr.Dispose();
                obOrlRdr = null;
            }

            // Only the first matching row is checked. W_1 to W_7 map Monday to Sunday, and the
            // flag must read exactly "1". For example, 12/25/2023 gives "Mon", so W_1 decides the
            // result. An empty day name leaves the result false.
            if (Ldt != null && Ldt.Rows.Count > 0)
            {
                if (c_day.ToUpper() == "MON" && Ldt.Rows[0]["W_1"].ToString().Trim() == "1") RetValue = true;
                else
                if (c_day.ToUpper() == "TUE" && Ldt.Rows[0]["W_2"].ToString().Trim() == "1") RetValue = true;
                else
                if (c_day.ToUpper() == "WED" && Ldt.Rows[0]["W_3"].ToString().Trim() == "1") RetValue = true;
                else
                if (c_day.ToUpper() == "THU" && Ldt.Rows[0]["W_4"].ToString().Trim() == "1") RetValue = true;
                else
                if (c_day.ToUpper() == "FRI" && Ldt.Rows[0]["W_5"].ToString().Trim() == "1") RetValue = true;
                else
                if (c_day.ToUpper() == "SAT" && Ldt.Rows[0]["W_6"].ToString().Trim() == "1") RetValue = true;
                else
                if (c_day.ToUpper() == "SUN" && Ldt.Rows[0]["W_7"].ToString().Trim() == "1") RetValue = true;
            }

            return RetValue;

        }

        /// <summary>
        /// Puts the RATE_CAT of the given rate type into szRateCat. When no row is found, szRateCat
        /// keeps whatever the caller passed in.
        /// </summary>
        public void fnRetRateType(string szRateTyId, ref string szRateCat)
        {
            String lstrQry = "";
            SqlDataReader objSDR;
            OracleDataReader objODr;
            DataTable ldtTbl;

            lstrQry = "SELECT RATE_TY_NM, RATE_CAT FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "' AND RATE_TY_ID = '" + fnSqlStr(szRateTyId) + "'";


            objSDR = null;
            objODr = null;
            ldtTbl = new DataTable();
            if (Db_Type == "1")
            {
                objSqlCmd.CommandText = lstrQry;
                objSDR = objSqlCmd.ExecuteReader();
                ldtTbl.Load(objSDR);
                objSDR.Close();
                objSDR.Dispose();
                objSDR = null;
            }
            else
            {
                objOrlCmd.CommandText = lstrQry;
                objODr = objOrlCmd.ExecuteReader();
                ldtTbl.Load(objODr);
                objODr.Close();
                objODr.Dispose();
                objODr = null;
            }
            if (ldtTbl != null && ldtTbl.Rows.Count > 0)
            {
                szRateCat = ldtTbl.Rows[0]["RATE_CAT"].ToString().Trim();
            }
        }



        /// <summary>
        /// Returns A6_id from FO_ROOM_TYPE_TARIFF for the room type, rate type and currency, keyed
        /// the same way as the non-"V" branch of fnGetPlanInclusiveInd.
        /// </summary>
        int fnPlanIncsvTax(string Room_Ty_Id, string Rate_Ty_Id, string Currency_Id)
        {
            string Qry = "";
            string lstrRateCat = "";
            int A6_id = 0;
            DataTable ldstbl;


            Qry = "Select Rate_Cat From FO_ROOM_RATE_TYPE Where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' And Rate_Ty_Id = '" + fnSqlStr(Rate_Ty_Id) + "'";
            lstrRateCat = objConn.GetStr(Db_Type, Qry, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

            Qry = "Select A6_id From FO_ROOM_TYPE_TARIFF WHERE COMPANY_ID  = '" + fnSqlStr(Company_Id.Trim()) + "' AND ROOM_TY_ID  = '" + fnSqlStr(Room_Ty_Id) + "' AND RATE_TY_ID  = '" + fnSqlStr(Rate_Ty_Id) + "' AND CURRENCY_ID = '" + fnSqlStr(Currency_Id) + "'";
            ldstbl = objConn.GetDT(Db_Type, Qry, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
            if (ldstbl != null && ldstbl.Rows.Count > 0)
            {

                // A blank value or a missing row leaves the result at 0. Non-numeric text makes
                // Convert.ToInt32 throw.
                if (ldstbl.Rows[0]["A6_id"].ToString().Trim() != "") A6_id = Convert.ToInt32(ldstbl.Rows[0]["A6_id"].ToString().Trim());

            }

            return A6_id;
        }
    }
}
