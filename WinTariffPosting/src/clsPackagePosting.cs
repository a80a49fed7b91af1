using System;
using System.Data;
using System.Data.SqlClient;

namespace WinTariffPosting
{
    /// <summary>
    /// Posts the package items of a stay for one date. The items and their amounts are the ones
    /// clsCreatePlanPost.fnGetPckgAmt charges on that date; each becomes a charge line with its
    /// taxes: type N when FO_CONT.M10_Ind is 1, otherwise type G with audit indicator 3.
    /// </summary>
    public class clsPackagePosting
    {
        private clsConn objConn = new clsConn();
        private string constr;
        private string userid;
        private string Company_Id;
        private string Db_Type;
        private SqlConnection objSqlCon;
        private SqlCommand objSqlCmd;

        public string CONSTR
        {
            set { constr = value; }
            get { return constr; }
        }

        public string USERID
        {
            set { userid = value; }
            get { return userid; }
        }

        public string COMPANY_ID
        {
            set { Company_Id = value; }
            get { return Company_Id; }
        }

        public string DB_TYPE
        {
            set { Db_Type = value; }
            get { return Db_Type; }
        }

        public SqlConnection OBJSQLCON
        {
            set { objSqlCon = value; }
            get { return objSqlCon; }
        }

        public SqlCommand OBJSQLCMD
        {
            set { objSqlCmd = value; }
            get { return objSqlCmd; }
        }

        /// <summary>
        /// Posts the package items of registration (or reservation) regNo for curDt (MM/dd/yyyy).
        /// pckgDisc is the package discount percentage. A reservation posts to FC_ROOM_TRN_RS, a
        /// check-in computation (bCheckIn 1) to FC_ROOM_TRN_RS1, and the night posting to
        /// FC_GUEST_CHR and FC_ROOM_TRN with a new charge number. Returns false on any error.
        /// </summary>
        public bool PckgPosting(string roomNo, long regNo, string curDt, string roomTyId, string rateTyId, string currencyId,
            int pax, double pckgDisc, bool bCreateReservation, int bCheckIn)
        {
            try
            {
                DataTable dt = fnGetDT("SELECT ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID, ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_COMPANY WHERE COMPANY_ID = @P0", Company_Id.Trim());
                string baseCurId = dt.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                int decLimit = Convert.ToInt32(dt.Rows[0]["VAL_DECIM_LIMIT"]);
                string trnTy = Convert.ToString(fnGetDT("SELECT ISNULL(M10_Ind,0) AS M10_Ind FROM FO_CONT WHERE COMPANY_ID = @P0", Company_Id.Trim()).Rows[0]["M10_Ind"]) == "1" ? "N" : "G";
                DataTable dtCtl = fnGetDT("SELECT ISNULL(D12_IND,0) AS D12_IND, ISNULL(Z6_Ind,0) AS Z6_Ind, ISNULL(EXT_CHRG_EDIT_IND,0) AS EXT_CHRG_EDIT_IND FROM FO_CONTROL WHERE COMPANY_ID = @P0", Company_Id.Trim());
                object conv = fnGetDT(bCreateReservation ? "SELECT CONV_RATE FROM FO_RESERVE WHERE COMPANY_ID = @P0 AND RESERVE_NO = @P1"
                    : "SELECT CONV_RATE FROM FO_CHECKIN WHERE COMPANY_ID = @P0 AND REG_NO = @P1", Company_Id.Trim(), regNo).Rows[0]["CONV_RATE"];
                double convRate = (conv == DBNull.Value) ? 1 : Convert.ToDouble(conv);

                // The items come with the amount fnGetPckgAmt gives them for this date, in the
                // stay's currency.
                DataTable dtItems = new DataTable();
                dtItems.Columns.Add("REVENUE_ID"); dtItems.Columns.Add("OUTLET_ID"); dtItems.Columns.Add("AMT", typeof(double)); dtItems.Columns.Add("TAX_STRUCTURE_ID");
                clsCreatePlanPost objCP = new clsCreatePlanPost();
                objCP.COMPANY_ID = Company_Id.Trim();
                objCP.DB_TYPE = Db_Type;
                objCP.CONSTR = constr;
                objCP.USERID = userid;
                objCP.OBJSQLCON = objSqlCon;
                objCP.OBJSQLCMD = objSqlCmd;
                objCP.fnGetPckgAmt(roomNo, regNo, curDt, roomTyId, rateTyId, currencyId, pax, pckgDisc, convRate,
                    Convert.ToInt32(dtCtl.Rows[0]["D12_IND"]), Convert.ToInt32(dtCtl.Rows[0]["Z6_Ind"]), Convert.ToInt32(dtCtl.Rows[0]["EXT_CHRG_EDIT_IND"]), bCreateReservation, dtItems);

                string roomTrnTable = bCreateReservation ? "FC_ROOM_TRN_RS" : (bCheckIn == 1 ? "FC_ROOM_TRN_RS1" : "FC_ROOM_TRN");
                bool foreign = currencyId.Trim() != "" && currencyId.Trim() != baseCurId;
                clsTaxCalc objTaxCalc = new clsTaxCalc();
                objTaxCalc.COMPANY_ID = Company_Id.Trim();
                objTaxCalc.USERID = userid;

                foreach (DataRow item in dtItems.Rows)
                {
                    double fornAmt = (double)item["AMT"];
                    if (fornAmt == 0) continue;
                    // A stay in a foreign currency posts the base amount and keeps the foreign one.
                    double amt = Math.Round(foreign ? fornAmt * convRate : fornAmt, decLimit);
                    string revId = item["REVENUE_ID"].ToString();
                    string outletId = item["OUTLET_ID"].ToString();
                    DataTable dtRev = fnGetDT("SELECT REVENUE_NM FROM FC_REVENUE WHERE COMPANY_ID = @P0 AND REVENUE_ID = @P1", Company_Id.Trim(), revId);
                    object revNm = dtRev.Rows.Count > 0 ? dtRev.Rows[0]["REVENUE_NM"] : DBNull.Value;

                    // Only the night posting makes a guest charge; it takes the next number of
                    // the charge type from FC_TRN_SNO.
                    long chrTrnNo = 0;
                    if (!bCreateReservation && bCheckIn == 0)
                    {
                        DataTable dtNo = fnGetDT("SELECT ISNULL(TRN_SNO,0) AS TRN_SNO FROM FC_TRN_SNO WHERE COMPANY_ID = @P0 AND UPPER(TRN_TY_ID) = @P1", Company_Id.Trim(), trnTy);
                        if (dtNo.Rows.Count == 0)
                            return false;
                        chrTrnNo = Convert.ToInt64(dtNo.Rows[0]["TRN_SNO"]) + 1;
                        fnExec("UPDATE FC_TRN_SNO SET TRN_SNO = @P0 WHERE COMPANY_ID = @P1 AND UPPER(TRN_TY_ID) = @P2", chrTrnNo, Company_Id.Trim(), trnTy);
                        fnInsert("FC_GUEST_CHR", "COMPANY_ID", Company_Id.Trim(), "CHR_TRN_TY_ID", trnTy, "CHR_TRN_NO", chrTrnNo, "TRN_DT", curDt,
                            "OUTLET_ID", outletId, "REVENUE_ID", revId, "REVENUE_NM", revNm, "ROOM_NO", roomNo, "REG_NO", regNo, "AMT", amt,
                            "CHR_CURRENCY_ID", foreign ? currencyId : (object)DBNull.Value, "CHR_CONV_RATE", foreign ? convRate : (object)DBNull.Value,
                            "CHR_FORN_AMT", foreign ? fornAmt : (object)DBNull.Value, "NARRATION", "PACKAGE POSTING", "STATUS", 1, "AUDIT_IND", 3,
                            "C_BY", userid, "C_DT", DateTime.Now, "UPDATE_BY", userid, "UPDATE_DT", DateTime.Now);
                    }

                    long sNo = Convert.ToInt64(fnGetDT("SELECT ISNULL(MAX(SNO),0) AS SNO FROM " + roomTrnTable + " WHERE COMPANY_ID = @P0 AND REG_NO = @P1", Company_Id.Trim(), regNo).Rows[0]["SNO"]) + 1;
                    fnInsert(roomTrnTable, "COMPANY_ID", Company_Id.Trim(), "REG_NO", regNo, "SNO", sNo, "SPLIT_SNO", 0, "ROOM_NO", roomNo,
                        "TRN_DT", curDt, "TRN_IND", "C", "OUTLET_ID", outletId, "REVENUE_ID", revId, "REVENUE_NM", revNm, "TAX_ID", revId,
                        "DRCR_IND", 1, "AMT", amt, "CURRENCY_ID", foreign ? currencyId : (object)DBNull.Value, "CONV_RATE", foreign ? convRate : (object)DBNull.Value,
                        "FORN_AMT", foreign ? fornAmt : (object)DBNull.Value, "REF_TRN_TY_ID", trnTy, "REF_BILL_NO", chrTrnNo, "SPLIT_BILL_SNO", 1,
                        "UPDATE_BY", userid, "UPDATE_DT", DateTime.Now);

                    if (item["TAX_STRUCTURE_ID"].ToString() != "")
                        objTaxCalc.fnTaxCalculation(Db_Type, objSqlCon, objSqlCmd, null, null, trnTy, "F", item["TAX_STRUCTURE_ID"].ToString(), amt, revId, curDt,
                            outletId, chrTrnNo, roomNo, regNo, null, 0, 0, 0, bCreateReservation, 0, 1, 0, "", 1, "", foreign ? convRate : 1,
                            foreign ? currencyId : "", 0, false, "", 0, 0, bCheckIn);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs a query with its values bound as @P0, @P1, ... on the caller's command, which is
        /// left without parameters for the statements that follow.
        /// </summary>
        private DataTable fnGetDT(string sql, params object[] values)
        {
            fnBind(values);
            try { return objConn.GetDT(Db_Type, sql, objSqlCon, objSqlCmd, null, null); }
            finally { objSqlCmd.Parameters.Clear(); }
        }

        private void fnExec(string sql, params object[] values)
        {
            fnBind(values);
            try { objConn.InsUpdDel(Db_Type, sql, objSqlCon, objSqlCmd, null, null); }
            finally { objSqlCmd.Parameters.Clear(); }
        }

        /// <summary>
        /// Inserts one row from column/value pairs, every value bound as a parameter.
        /// </summary>
        private void fnInsert(string table, params object[] colsAndValues)
        {
            string cols = "", vals = "";
            object[] values = new object[colsAndValues.Length / 2];
            for (int i = 0; i < values.Length; i++)
            {
                cols += (i > 0 ? "," : "") + colsAndValues[2 * i];
                vals += (i > 0 ? "," : "") + "@P" + i;
                values[i] = colsAndValues[2 * i + 1];
            }
            fnExec("INSERT INTO " + table + " (" + cols + ") VALUES (" + vals + ")", values);
        }

        private void fnBind(object[] values)
        {
            objSqlCmd.Parameters.Clear();
            for (int i = 0; i < values.Length; i++)
                objSqlCmd.Parameters.AddWithValue("@P" + i, values[i] ?? DBNull.Value);
        }
    }
}
