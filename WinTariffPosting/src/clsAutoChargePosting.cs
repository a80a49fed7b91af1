/*
 * Posts automatic charges for one reservation or check-in on a given date. FN_AUTO_CHRG_POST reads
 * the charge definitions joined to the reservation or check-in. It decides for each row from S_Ind
 * and the dates whether the row is due, and passes each due row to fnCreateAutoChargeNA. That
 * method reads company and front-office settings, converts a foreign-currency amount, and splits
 * and adds tax through clsTaxCalc. On the plain posting path it numbers and inserts a guest charge
 * row, then inserts a room transaction row and posts its taxes. Db_Type, Company_Id, userid and
 * the SQL and Oracle connection and command objects must be set before posting, because every
 * query passes them to objConn. fnLogFile appends messages to a text file under the application
 * folder.
 */
#region [Using]
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Collections;
using System.IO;
#endregion

#region [NameSpaces]
namespace WinTariffPosting
{
    #region [Class clsAutoChargePosting]
    /// <summary>
    /// Class for Charge Posting.
    /// </summary>
    public class clsAutoChargePosting
    {
        #region [Class variables]
        /// <summary>
        /// Database Connectivity.
        /// </summary>
        private clsConn objConn = new clsConn();
        #endregion

        #region [Methods]
        #region [CONSTR]
        /// <summary>
        /// Connection String.
        /// </summary>
        private string constr;
        #endregion
        #region [CONSTR]

        /// <summary>
        /// Connection string of Database.
        /// </summary>
        public string CONSTR
        {
            get
            {
                // Read by FN_AUTO_CHRG_POST and written to nowhere else in this class; the posting
                // queries go through objConn and the connection objects rather than this string.
                return constr;
            }
            set
            {
                constr = value;
            }
        }
        #endregion

        #region [USERID]
        /// <summary>
        /// The user id of system.
        /// </summary>
        private string userid;
        #endregion
        #region [USERID]
        /// <summary>
        /// The user id of system.
        /// </summary>
        public string USERID
        {
            get
            {
                return userid;
            }
            // Written into the C_BY and UPDATE_BY columns of every guest charge and room
            // transaction row this class inserts.
            set
            {
                userid = value;
            }
        }
        #endregion
        #region [COMPANY_ID]
        /// <summary>
        /// The Company Id.
        /// </summary>
        private string Company_Id;
        #endregion
        #region [COMPANY_ID]
        /// <summary>
        /// The Company Id.
        /// </summary>
        public string COMPANY_ID
        {
            get
            {
                return Company_Id;
            }
            // Filters every query and update in this class. fnCreateAutoChargeNA calls Trim on it,
            // so a null value throws there, and that posting returns false.
            set
            {
                Company_Id = value;
            }
        }
        #endregion

        #region [DB_TYPE]
        /// <summary>
        /// The Database Type.
        /// </summary>
        private string Db_Type;
        #endregion
        #region [DB_TYPE]
        /// <summary>
        /// The Database Type.
        /// </summary>
        public string DB_TYPE
        {
            get
            {
                return Db_Type;
            }
            // Passed as the first argument of every objConn and clsTaxCalc call, and copied to
            // clsCreateTariff before the offset lookup.
            set
            {
                Db_Type = value;
            }
        }
        #endregion

        /// <summary>
        /// The Base Currency Id.
        /// </summary>
        private string Base_Currency_Id;
        #region [BASE_CURRENCY_ID]
        /// <summary>
        /// The Base Currency Id.
        /// </summary>
        public string BASE_CURRENCY_ID
        {
            get
            {
                return Base_Currency_Id;
            }
            // fnCreateAutoChargeNA overwrites this from MST_COMPANY on every posting. After the
            // first posted charge, FN_AUTO_CHRG_POST's fallback for a blank currency uses the
            // company value rather than what the caller set.
            set
            {
                Base_Currency_Id = value;
            }
        }
        #endregion
        #region [CURRENCYDECLENGTH]
        /// <summary>
        /// The CurrencyDecLength.
        /// </summary>
        private int CurrencyDecLength;
        /// <summary>
        /// The CurrencyDeclength Property.
        /// </summary>
        public int CURRENCYDECLENGTH
        {
            get
            {
                return CurrencyDecLength;
            }
            // Also reloaded from MST_COMPANY.VAL_DECIM_LIMIT on each posting. It sets the decimal
            // places of the rounded AMT and FINAL_AMT columns.
            set
            {
                CurrencyDecLength = value;
            }
        }
        #endregion

        #region [Y3_IND]
        /// <summary>
        /// The Offset Indicator.
        /// </summary>
        private int Y3_Ind;
        /// <summary>
        /// The Offset Indicator Property.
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
        #endregion

        #region [ERRMSG]
        /// <summary>
        /// ErrMsg.
        /// </summary>
        private string ErrMsg;
        /// <summary>
        /// ErrMsg.
        /// </summary>
        public string ERRMSG
        {
            get
            {
                return ErrMsg;
            }
            set
            {
                ErrMsg = value;
            }
        }
        #endregion


        #region [OBJSQLCON]
        /// <summary>
        /// SQL Connection.
        /// </summary>
        private SqlConnection objSqlCon;
        /// <summary>
        /// SQL Connection.
        /// </summary>
        public SqlConnection OBJSQLCON
        {
            get
            {
                return objSqlCon;
            }
            // Every database call in this class passes both the SQL and the Oracle connection and
            // command pairs along with Db_Type, so the pair that Db_Type needs must be assigned.
            set
            {
                objSqlCon = value;
            }
        }
        #endregion

        #region [objSqlCmd]
        /// <summary>
        /// SQL Command.
        /// </summary>
        private SqlCommand objSqlCmd;
        /// <summary>
        /// SQL Command.
        /// </summary>
        public SqlCommand OBJSQLCMD
        {
            get
            {
                return objSqlCmd;
            }
            set
            {
                objSqlCmd = value;
            }
        }
        #endregion

        #region [objOrlCon]
        /// <summary>
        /// Oracle Connection.
        /// </summary>
        private OracleConnection objOrlCon;
        /// <summary>
        /// Oracle Connection.
        /// </summary>
        public OracleConnection OBJORLCON
        {
            get
            {
                return objOrlCon;
            }
            set
            {
                objOrlCon = value;
            }
        }
        #endregion

        #region [objOrlCmd]
        /// <summary>
        /// Oracle Command.
        /// </summary>
        private OracleCommand objOrlCmd;
        /// <summary>
        /// Oracle Command.
        /// </summary>
        public OracleCommand OBJORLCMD
        {
            get
            {
                return objOrlCmd;
            }
            set
            {
                objOrlCmd = value;
            }
        }
        #endregion

        #region [fnSqlStr]
        /// <summary>
        /// Escapes a value for use inside a quoted SQL literal.
        /// </summary>
        private static string fnSqlStr(string value)
        {
            // Doubles each single quote so a value placed between quotes stays one SQL literal;
            // for example ab'c becomes ab''c. Null passes through unchanged, and string
            // concatenation turns it into an empty literal.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion

        #region [FN_AUTO_CHRG_POST]
        /// <summary>
        /// Posts the automatic charges of a reservation or check-in for the given date.
        /// </summary> 
        /// <returns>True or False.</returns>
        public bool FN_AUTO_CHRG_POST(string Cur_Dt, long Reserve_No, bool bCreateForReservation = false, int bCheckIn = 0)
        {
            string lStrSQL = "";
            decimal C_CHR_AMT = 0;
            string C_ID = string.Empty;
            long C_QTY = 0;
            string C_ROOM_NO = string.Empty;
            string C_REV_ID = string.Empty;
            string SP_OUTLET_ID = string.Empty;
            long C_CHR_TRN_NO = 0;
            long C_RET_CHR_TRN_NO = 0;
            long C_REG_NO = 0;
            // Starts true and is combined with each posting result. With no rows, or no due rows,
            // the method still returns true.
            bool PostInProcess = true;
            // Set in every branch for every row, so one row's decision never carries into the next
            // row.
            bool OKForChrgPost = false;
            bool fn_AUTO_CHRG_POST = false;

            try
            {
                // A bCheckIn of 1 reads AAFO0M0283 joined to FO_CHECKIN by Reg_No and takes the
                // room number from the check-in. Any other value reads AAFO0M0282 joined to
                // FO_RESERVE by Reserve_No, with no room. In both queries, rows with S_Ind 1 or 3
                // are kept whatever the date, while other rows are kept only when Cur_Dt lies
                // between S_DT and E_DT.
                if (bCheckIn == 1)
                {
                    // Style 101 turns S_DT and E_DT into mm/dd/yyyy text (SDT, EDT), which the
                    // DATEDIFF queries below compare with Cur_Dt.
                    lStrSQL = " Select A.R_N, A.R_I, A.O_I, A.C_A, B.ROOM_NO, A.C_ID, IsNull(A.S_IND,0) As S_IND, A.S_DT, A.A_Ind, A.E_Dt, Convert(varchar,A.S_DT,101) As SDT, Convert(varchar,A.E_Dt,101) As EDT " +
                                 " from AAFO0M0283 A inner join FO_CHECKIN B on " +
                                 " A.Company_Id=B.Company_Id And A.R_N =B.Reg_No " +
                                 " Where " +
                                 " A.Company_Id='" + fnSqlStr(Company_Id) + "' And ( A.S_Ind =1 Or A.S_Ind =3 Or" +
                                 "        ('" + fnSqlStr(Cur_Dt) + "' Between A.S_DT and A.E_DT ) ) And B.Reg_No=" + Reserve_No;
                }
                else
                {
                    // ROOM_NO is selected as an empty literal, so every reservation charge is
                    // posted with a blank room number.
                    lStrSQL = " Select A.R_N, A.R_I, A.O_I, A.C_A, '' ROOM_NO, A.C_ID, IsNull(A.S_IND,0) As S_IND, A.S_DT, A.A_Ind, A.E_Dt, Convert(varchar,A.S_DT,101) As SDT, Convert(varchar,A.E_Dt,101) As EDT " +
                                " from AAFO0M0282 A inner join FO_RESERVE B on " +
                                " A.Company_Id=B.Company_Id And A.R_N =B.Reserve_No " +
                                " Where " +
                                " A.Company_Id='" + fnSqlStr(Company_Id) + "' And ( A.S_Ind =1 Or A.S_Ind =3 Or" +
                                "        ('" + fnSqlStr(Cur_Dt) + "' Between A.S_DT and A.E_DT ) ) And B.Reserve_No=" + Reserve_No;
                }

                DataTable dtT;
                // A null table would throw on Rows and the method would return false. An empty
                // table posts nothing and returns true.
                dtT = objConn.GetDT(Db_Type, lStrSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                if (dtT.Rows.Count > 0)
                {
                    #region [TDataSet]
                    for (int j = 0; j < dtT.Rows.Count; j++)
                    {
                        // C_REG_NO is not reset per row, so a blank R_N keeps the previous row's
                        // number, or 0 on the first row. Values outside the Int32 range throw and
                        // end the whole call with false.
                        if (dtT.Rows[j]["R_N"].ToString().Trim() != "")
                        {
                            C_REG_NO = System.Convert.ToInt32(dtT.Rows[j]["R_N"].ToString().Trim());
                        }
                        // The amount and quantity are reset per row, so a blank C_A posts a zero
                        // amount rather than the previous row's amount.
                        C_CHR_AMT = 0;
                        C_QTY = 0;
                        if (dtT.Rows[j]["C_A"].ToString().Trim() != "")
                        {
                            C_CHR_AMT = System.Convert.ToDecimal(dtT.Rows[j]["C_A"].ToString().Trim());
                        }

                        // A_Ind is used as the quantity. A blank value or 0 is turned into 1
                        // below, so every posted charge has a quantity of at least 1.
                        if (dtT.Rows[j]["A_Ind"].ToString().Trim() != "")
                        {
                            C_QTY = System.Convert.ToInt32(dtT.Rows[j]["A_Ind"].ToString().Trim());
                        }
                        C_REV_ID = dtT.Rows[j]["R_I"].ToString().Trim();
                        SP_OUTLET_ID = dtT.Rows[j]["O_I"].ToString().Trim();
                        C_ROOM_NO = dtT.Rows[j]["ROOM_NO"].ToString().Trim();

                        // Reset per row. The returned transaction number comes back through the
                        // ref argument of fnCreateAutoChargeNA.
                        C_CHR_TRN_NO = 0;
                        C_RET_CHR_TRN_NO = 0;

                        if (C_QTY == 0)
                        {
                            C_QTY = 1;
                        }
                        // A blank currency falls back to the base currency, so the posting needs
                        // no conversion.
                        C_ID = dtT.Rows[j]["C_ID"].ToString().Trim();
                        if (C_ID == "")
                        {
                            C_ID = Base_Currency_Id;
                        }

                        string strSQL;
                        // S_Ind is never blank because the query wraps it in IsNull(...,0). A
                        // value of 3 posts only on S_DT itself. DATEDIFF returns Cur_Dt minus SDT
                        // in days, so an S_DT one day before Cur_Dt gives 1 and the row is
                        // skipped. Values other than 2 and 3 post on every call; for S_Ind 1 the
                        // query applies no date filter at all.
                        if (System.Convert.ToInt32(dtT.Rows[j]["S_Ind"].ToString().Trim()) == 3)
                        {
                            strSQL = "SELECT DATEDIFF(\"d\",'" + fnSqlStr(dtT.Rows[j]["SDT"].ToString().Trim()) + "','" + fnSqlStr(Cur_Dt) + "') AS CURRDIFFDATE";
                            int intDateDifference = System.Convert.ToInt32(objConn.GetStr(Db_Type, strSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd));
                            if (intDateDifference == 0)
                            {
                                OKForChrgPost = true;
                            }
                            else
                            {
                                OKForChrgPost = false;
                            }
                        }
                        else if (System.Convert.ToInt32(dtT.Rows[j]["S_Ind"].ToString().Trim()) == 2)
                        {
                            strSQL = "SELECT DATEDIFF(\"d\",'" + fnSqlStr(dtT.Rows[j]["SDT"].ToString().Trim()) + "','" + fnSqlStr(Cur_Dt) + "') AS CURRDIFFDATE";

                            int intStDateDifference = System.Convert.ToInt32(objConn.GetStr(Db_Type, strSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd));

                            strSQL = "SELECT DATEDIFF(\"d\",'" + fnSqlStr(dtT.Rows[j]["EDT"].ToString().Trim()) + "','" + fnSqlStr(Cur_Dt) + "') AS CURRDIFFDATE";
                            int intEdDateDifference = System.Convert.ToInt32(objConn.GetStr(Db_Type, strSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd));

                            if (intStDateDifference >= 0 && intEdDateDifference <= 0)
                            {
                                OKForChrgPost = true;
                            }
                            else
                            {
                                OKForChrgPost = false;
                            }
                        }
                        else
                        {
                            //By default the preference is set to unit-based type 
                            OKForChrgPost = true;
                        }
                        // Each eligible row is posted on its own. One failed posting does not stop
                        // the rows after it, but the call then returns false.
                        if (OKForChrgPost)
                        {
                            // The compound & assignment always runs the call, even when
                            // PostInProcess is already false. bCreateForReservation and bCheckIn
                            // pass through unchanged and choose the target table inside the call.
                            PostInProcess &= fnCreateAutoChargeNA(C_REG_NO, Cur_Dt, C_CHR_AMT, C_REV_ID, C_QTY, C_ID,
                            C_ROOM_NO, C_CHR_TRN_NO, ref C_RET_CHR_TRN_NO, SP_OUTLET_ID, bCreateForReservation,
                            bCheckIn);
                        }
                    }
                    #endregion
                }

                // True means that the query and the loop finished without an exception and no
                // charge posting failed. It does not mean that any charge was posted.
                fn_AUTO_CHRG_POST = PostInProcess;
            }
            catch (Exception)
            {
                // Catches any exception, including a non-numeric column value. Postings made for
                // earlier rows are not undone here.
                fn_AUTO_CHRG_POST = false;
            }
            return fn_AUTO_CHRG_POST;
        }
        #endregion
        #region [fnCreateAutoChargeNA]
        /// <summary>
        /// Creates one automatic charge posting with its room transaction and taxes.
        /// </summary>
        /// <returns>True or False.</returns>
        private bool fnCreateAutoChargeNA(long C_REG_NO, string curDt, decimal C_CHR_AMT,
          string C_REV_ID, long C_QTY, string C_ID, string C_ROOM_NO, long C_CHR_TRN_NO,
          ref long C_RET_CHR_TRN_NO, string SP_OUTLET_ID, bool bCreateForReservation = false, int bCheckIn = 0,
          bool bCallFrChkOut = false , bool bPickupChrg= false, string AddlNarr="")
        {
            // Column-to-value map given to wsInit.cDbUntility.wInsertQry. It first builds the
            // FC_GUEST_CHR row and is later replaced by a new table for the room transaction row.
            System.Collections.Hashtable TmpAdoRecordSet = new System.Collections.Hashtable();

            // Stays 0 when the charge is in the base currency. The tax call then passes 1 instead.
            double C_CONV_RATE = 0;
            double TotChrAmt = 0;
            double TaxableAmt = 0;
            double FinalAmt = 0;
            double iValT = 0;

            double TaxOnAmt = 0;
            double TaxExcludedAmt = 0;
            double NewTotAmt = 0;
            double C_TAX_AMT = 0;
            double TAX_AMT = 0;

            string strSQL = "";
            string lStrSQL = "";
            int AccPostRev = 0;
            string guestRecType = string.Empty;
            long iMaxSNo = 0;
            long B_BILL_NO = 0;
            long B_TRN_SNO = 0;
            DataTable dtTmp = new DataTable();

            clsTaxCalc objTaxCalc = new clsTaxCalc();
            clsCreateTariff objCreateTariff = new clsCreateTariff();
            objCreateTariff.DB_TYPE = Db_Type;


            try
            {
                objTaxCalc.COMPANY_ID = Company_Id.Trim();

                // An empty offset makes every timestamp below use the server's GETDATE().
                // Otherwise the times use SWITCHOFFSET with that offset. A null result throws on
                // Trim, and the posting returns false.
                string Offset_Time_Zone = objCreateTariff.fnGetOffSetSetting(objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, Company_Id.Trim());

                if (Offset_Time_Zone.Trim() == "")
                {
                    // CURDTTM joins style 101 (mm/dd/yyyy) and style 114 (hh:mi:ss:mmm). It is the
                    // only column read below, and it fills C_DT and UPDATE_DT.
                    strSQL = "SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),114) AS CURDTTM, CONVERT(VARCHAR,GETDATE(),101) AS CURDT, SUBSTRING(CONVERT(VARCHAR,GETDATE(),114),0,6) AS CURTM";
                }
                else
                {
                    strSQL = "SELECT CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnSqlStr(Offset_Time_Zone.Trim()) + "')),101) + ' ' + LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnSqlStr(Offset_Time_Zone.Trim()) + "')),114),12) AS CURDTTM, CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnSqlStr(Offset_Time_Zone.Trim()) + "')),101) AS CURDT, SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnSqlStr(Offset_Time_Zone.Trim()) + "')),114),0,6) AS CURTM";
                }

                DataTable dtCurDtTm;
                dtCurDtTm = objConn.GetDT(Db_Type, strSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                string CurDTTM = "";

                // With no row returned, C_DT and UPDATE_DT are written as empty strings.
                if (dtCurDtTm != null && dtCurDtTm.Rows.Count > 0)
                {
                    CurDTTM = dtCurDtTm.Rows[0]["CURDTTM"].ToString().Trim();
                }

                strSQL = "SELECT ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT, ISNULL(In_Gst_Ind,0) AS In_Gst_Ind, ISNULL(K_Tax,0) AS K_Tax FROM MST_COMPANY WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "'";

                DataTable dtMstComp;
                dtMstComp = objConn.GetDT(Db_Type, strSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                if (dtMstComp != null && dtMstComp.Rows.Count > 0)
                {
                    // Replaces the class-wide base currency and decimal length on every call. The
                    // values persist for later rows and later calls.
                    Base_Currency_Id = dtMstComp.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                    CurrencyDecLength = System.Convert.ToInt32(dtMstComp.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
                }

                strSQL = "SELECT ISNULL(A22_IND,0) AS A22_IND, ISNULL(D12_Ind,0) AS D12_Ind, ISNULL(Forn_Round_Off_Ind,0) AS Forn_Round_Off_Ind FROM FO_CONTROL WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "'";

                DataTable dtFOCon;
                dtFOCon = objConn.GetDT(Db_Type, strSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                int intFORoundOff = 0;

                if (dtFOCon != null && dtFOCon.Rows.Count > 0)
                {
                    // A22_IND switches on the tax-inclusive split below. D12_Ind chooses the dated
                    // rate table. Forn_Round_Off_Ind gives the decimal places for the converted
                    // amount. Each defaults to 0 when FO_CONTROL has no row.
                    AccPostRev = System.Convert.ToInt32(dtFOCon.Rows[0]["A22_IND"].ToString().Trim());
                    guestRecType = dtFOCon.Rows[0]["D12_Ind"].ToString().Trim();
                    intFORoundOff = System.Convert.ToInt32(dtFOCon.Rows[0]["Forn_Round_Off_Ind"].ToString().Trim());
                }

                // Example: an amount of 250.50 and a quantity of 2 give a total of 501 in the
                // charge currency.
                TotChrAmt = System.Convert.ToDouble(C_CHR_AMT) * System.Convert.ToDouble(C_QTY);

                // Only a currency that differs from the base currency is converted. Otherwise the
                // total is kept as it is.
                if (C_ID.Trim() != Base_Currency_Id.Trim())
                {
                    if (guestRecType == "1")
                    {
                        // With D12_Ind 1, the rate is the latest MST_CURRENCY1 entry whose E_DT is
                        // on or before the posting date. Otherwise the single MST_CURRENCY rate is
                        // used.
                        strSQL = "SELECT TOP 1 ISNULL(SALE_CONV_RATE,0) FROM MST_CURRENCY1 WHERE CURRENCY_ID='" + fnSqlStr(C_ID) + "' AND E_DT <='" + fnSqlStr(curDt) + "' ORDER BY E_DT DESC";
                    }
                    else
                    {
                        strSQL = "Select SALE_CONV_RATE from MST_CURRENCY where CURRENCY_ID='" + fnSqlStr(C_ID) + "'";
                    }

                    // A result that is not numeric throws, and the posting returns false.
                    C_CONV_RATE = System.Convert.ToDouble(objConn.GetStr(Db_Type, strSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd));

                    // Example: 501 at a rate of 3.5 gives 1753.5. A round-off value of 0 means no
                    // rounding here, not rounding to whole units.
                    NewTotAmt = TotChrAmt * System.Convert.ToDouble(C_CONV_RATE);
                    if (intFORoundOff != 0)
                    {
                        NewTotAmt = System.Math.Round(NewTotAmt, intFORoundOff);
                    }
                }
                else
                {
                    NewTotAmt = TotChrAmt;
                }

                strSQL = "SELECT TAX_STRUCTURE_ID FROM FC_REVENUE WHERE COMPANY_ID = '" + fnSqlStr(Company_Id) + "' AND  REVENUE_ID = '" + fnSqlStr(C_REV_ID) + "'";

                string strTaxStructureID;
                // An empty tax structure skips every tax step, so TaxOnAmt stays 0 and FinalAmt
                // equals the converted amount.
                strTaxStructureID = objConn.GetStr(Db_Type, strSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                if (strTaxStructureID.Trim() != "")
                {
                    TaxOnAmt = 0;
                    TaxExcludedAmt = 0;
                    // Keeps the converted amount before any excluded tax is removed. It is passed
                    // as the taxable amount when taxes are posted.
                    TaxableAmt = NewTotAmt;

                    // With A22_IND 1, the charge is treated as tax-inclusive, except for pickup
                    // charges. For example, if 1180 yields an excluded tax of 180, the net amount
                    // becomes 1000.
                    if (AccPostRev == 1 && bPickupChrg == false)
                    {
                        TaxExcludedAmt = objTaxCalc.fnTaxCalculationExcl(Db_Type, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, "G", "C", strTaxStructureID, NewTotAmt, C_REV_ID, curDt, SP_OUTLET_ID, 0, C_ROOM_NO, C_REG_NO, null, 0, 0);

                        if (TaxExcludedAmt > 0)
                            NewTotAmt = NewTotAmt - TaxExcludedAmt;    //Amend TaxExcluded
                        dtTmp.Rows.Clear();
                    }
                    else
                    {
                        TaxExcludedAmt = 0;
                    }

                    // Tax is computed on the net amount left after any exclusion.
                    TaxOnAmt = objTaxCalc.fnNewTaxCalculation(Db_Type, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, "G", "C", strTaxStructureID, NewTotAmt, C_REV_ID, curDt, SP_OUTLET_ID, 0, C_ROOM_NO, C_REG_NO);
                }

                C_TAX_AMT = TaxOnAmt;
                // Example: a net of 1000 with 180 of tax gives a FinalAmt of 1180.
                FinalAmt = NewTotAmt + C_TAX_AMT;

                int intMaxSNo = 0;

                // Only a plain posting, with neither reservation nor check-in, creates a numbered
                // guest charge row. The other paths only find the next line number in a
                // reservation table, and they leave B_TRN_SNO and B_BILL_NO at 0.
                if (bCreateForReservation == false && bCheckIn == 0)
                {
                    //new receipt number
                    B_BILL_NO = 0;

                    // Reads the company's transaction and bill counters for type G. With no
                    // counter row, the transaction number starts at 1, and the updates below
                    // change no row.
                    lStrSQL = "SELECT TRN_SNO, TRN_BILL_NO FROM FC_TRN_SNO WHERE COMPANY_ID = '" + fnSqlStr(Company_Id) + "' AND  Upper(TRN_TY_ID) = 'G'";
                    DataTable dtNo;
                    dtNo = objConn.GetDT(Db_Type, lStrSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                    if (dtNo.Rows.Count != 0)
                    {
                        B_TRN_SNO = System.Convert.ToInt64(dtNo.Rows[0]["TRN_SNO"].ToString().Trim()) + 1;
                        // A blank bill counter counts as 0, so the first bill number becomes 1.
                        if (string.IsNullOrEmpty(dtNo.Rows[0]["TRN_BILL_NO"].ToString()) == false)
                            B_BILL_NO = System.Convert.ToInt64(dtNo.Rows[0]["TRN_BILL_NO"].ToString().Trim());
                        else B_BILL_NO = 0;
                    }
                    else
                        B_TRN_SNO = 1;

                    // Example: a stored TRN_BILL_NO of 41 gives bill number 42.
                    B_BILL_NO++;

                    int intStatus = 0;

                    lStrSQL = "SELECT I_IND, ISNULL(I_NO,0) AS I_NO FROM FC_OUTLET WHERE COMPANY_ID = '" + fnSqlStr(Company_Id) + "' AND  OUTLET_ID  = '" + fnSqlStr(SP_OUTLET_ID) + "'";

                    DataTable dtFolioNo;
                    dtFolioNo = objConn.GetDT(Db_Type, lStrSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                    if (dtFolioNo.Rows.Count != 0)
                    {
                        // An outlet with I_IND 1 keeps its own counter. An I_NO of 7 gives bill
                        // number 8, and 8 is written back to FC_OUTLET.
                        if (dtFolioNo.Rows[0]["I_IND"].ToString().Trim() == "1")
                        {
                            B_BILL_NO = System.Convert.ToInt32(dtFolioNo.Rows[0]["I_NO"].ToString().Trim()) + 1;
                            intStatus = 1;

                            lStrSQL = "UPDATE FC_OUTLET SET I_NO=" + (System.Convert.ToInt32(dtFolioNo.Rows[0]["I_NO"].ToString().Trim()) + 1) + " WHERE COMPANY_ID = '" + fnSqlStr(Company_Id) + "' AND  OUTLET_ID  = '" + fnSqlStr(SP_OUTLET_ID) + "'";
                            iValT = objConn.InsUpdDel(Db_Type, lStrSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                        }
                    }

                    // The counter is saved as soon as the number is taken, before the guest charge
                    // row is inserted.
                    lStrSQL = "UPDATE FC_TRN_SNO SET TRN_SNO = " + (B_TRN_SNO) + " WHERE COMPANY_ID = '" + fnSqlStr(Company_Id) + "' AND  Upper(TRN_TY_ID) = 'G'";
                    iValT = objConn.InsUpdDel(Db_Type, lStrSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                    // The company bill counter is saved only when the outlet counter did not
                    // supply the number.
                    if (intStatus != 1)
                    {
                        lStrSQL = "UPDATE FC_TRN_SNO SET TRN_BILL_NO = " + (B_BILL_NO) + " WHERE COMPANY_ID = '" + fnSqlStr(Company_Id) + "' AND UPPER(TRN_TY_ID) = 'G'";
                        iValT = objConn.InsUpdDel(Db_Type, lStrSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                    }

                    TmpAdoRecordSet.Add("COMPANY_ID", Company_Id);
                    TmpAdoRecordSet.Add("CHR_TRN_TY_ID", "G");
                    TmpAdoRecordSet.Add("CHR_TRN_NO", B_TRN_SNO);
                    TmpAdoRecordSet.Add("TRN_DT", curDt);
                    // Example: a time of 14:05:30 in style 108 becomes 14.05 after the colons are
                    // replaced and five characters are kept.
                    if (Offset_Time_Zone.Trim() == "")
                        TmpAdoRecordSet.Add("#TRN_TM", "LEFT(REPLACE(CONVERT(VARCHAR,GETDATE(),108),':','.'),5)");
                    else
                        TmpAdoRecordSet.Add("#TRN_TM", "LEFT(REPLACE(CONVERT(VARCHAR,SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + fnSqlStr(Offset_Time_Zone.Trim()) + "'),108),':','.'),5)");
                    TmpAdoRecordSet.Add("OUTLET_ID", SP_OUTLET_ID);
                    TmpAdoRecordSet.Add("REVENUE_ID", C_REV_ID);

                    lStrSQL = "SELECT REVENUE_NM FROM FC_REVENUE WHERE COMPANY_ID = '" + fnSqlStr(Company_Id) + "' AND  REVENUE_ID = '" + fnSqlStr(C_REV_ID) + "'";
                    string strRMName;
                    strRMName = objConn.GetStr(Db_Type, lStrSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                    TmpAdoRecordSet.Add("REVENUE_NM", strRMName);
                    TmpAdoRecordSet.Add("ROOM_NO", C_ROOM_NO);
                    TmpAdoRecordSet.Add("REG_NO", C_REG_NO);

                    // VOUCHER_NO is left out of the row when the bill number is 0.
                    if (B_BILL_NO != 0)
                    {
                        TmpAdoRecordSet.Add("VOUCHER_NO", B_BILL_NO);
                    }
                    TmpAdoRecordSet.Add("VOUCHER_DT", curDt);

                    // CHR_FORN_AMT keeps the unconverted total, for example 501. The AMT column
                    // below holds the converted net.
                    if (C_ID.Trim().ToUpper() != Base_Currency_Id.Trim().ToUpper())
                        TmpAdoRecordSet.Add("CHR_FORN_AMT", TotChrAmt);

                    TmpAdoRecordSet.Add("CHR_CURRENCY_ID", C_ID);
                    TmpAdoRecordSet.Add("CHR_CONV_RATE", C_CONV_RATE);
                    TmpAdoRecordSet.Add("NARRATION", "AUTO CHARGE - N.A POSTING.");
                    // Rounded to CURRENCYDECLENGTH places with .NET's default midpoint-to-even
                    // rounding. AMT excludes tax, while FINAL_AMT includes it.
                    TmpAdoRecordSet.Add("AMT", System.Math.Round(NewTotAmt, CurrencyDecLength));
                    TmpAdoRecordSet.Add("FINAL_AMT", System.Math.Round(FinalAmt, CurrencyDecLength));
                    TmpAdoRecordSet.Add("STATUS", 1);

                    TmpAdoRecordSet.Add("HS_BOY", null);    //EMPLOYE_ID
                    // Pickup charges are marked with 6 and all others with 1. FN_AUTO_CHRG_POST
                    // always passes the default false.
                    TmpAdoRecordSet.Add("AUDIT_IND", bPickupChrg ? 6 : 1);
                    TmpAdoRecordSet.Add("C_BY", userid);

                    System.Text.StringBuilder strCDT;
                    System.Text.StringBuilder strUpdDT;

                    if (Offset_Time_Zone.Trim() == "")
                    {
                        strCDT = new System.Text.StringBuilder();
                        strCDT.Append("CONVERT(VARCHAR,GETDATE(),101) +' '+ ");
                        strCDT.Append("CONVERT(VARCHAR,GETDATE(),108)");
                    }
                    else
                    {
                        strCDT = new System.Text.StringBuilder();
                        strCDT.Append("(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + Offset_Time_Zone.Trim() + "')) ,101)) +' '+ ");
                        strCDT.Append("LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + Offset_Time_Zone.Trim() + "')) ,108),8)");
                    }

                    // Both timestamps use the single CURDTTM text read at the start, so C_DT and
                    // UPDATE_DT are equal.
                    TmpAdoRecordSet.Add("C_DT", CurDTTM);

                    TmpAdoRecordSet.Add("UPDATE_BY", userid);

                    if (Offset_Time_Zone.Trim() == "")
                    {
                        strUpdDT = new System.Text.StringBuilder();
                        strUpdDT.Append("CONVERT(VARCHAR,GETDATE(),101) +' '+ ");
                        strUpdDT.Append("CONVERT(VARCHAR,GETDATE(),108)");
                    }
                    else
                    {
                        strUpdDT = new System.Text.StringBuilder();
                        strUpdDT.Append("(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + Offset_Time_Zone.Trim() + "')) ,101))  +' '+ ");
                        strUpdDT.Append("LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + Offset_Time_Zone.Trim() + "')) ,108),8)");
                    }

                    TmpAdoRecordSet.Add("UPDATE_DT", CurDTTM);

                    // The guest charge row is inserted before the room transaction, which refers
                    // to it through REF_BILL_NO.
                    lStrSQL = wsInit.cDbUntility.wInsertQry("FC_GUEST_CHR", TmpAdoRecordSet);
                    iValT = objConn.InsUpdDel(Db_Type, lStrSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                    {
                        // Example: a highest SNO of 4 gives intMaxSNo 5 and iMaxSNo 4, which the
                        // shared increment turns into 5. A registration with no lines gives 1.
                        lStrSQL = "SELECT ISNULL(MAX(SNO),0) FROM FC_ROOM_TRN WHERE COMPANY_ID = '" + fnSqlStr(Company_Id) + "' AND REG_NO = " + C_REG_NO;
                        intMaxSNo = System.Convert.ToInt32(objConn.GetStr(Db_Type, lStrSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd));
                        if (intMaxSNo == 0) intMaxSNo = 1;
                        else intMaxSNo++;
                        iMaxSNo = intMaxSNo - 1;
                    }
                }
                else
                {
                    // For a reservation posting, the next line is taken from FC_ROOM_TRN_RS. For a
                    // check-in posting (bCheckIn 1), it is taken from FC_ROOM_TRN_RS1.
                    if (bCreateForReservation == true || bCheckIn != 1)
                    {
                        lStrSQL = "Select Max(SNo) as MaxSNo from FC_ROOM_TRN_RS Where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' and Reg_No = " + C_REG_NO;
                        DataTable dtChrg;
                        dtChrg = objConn.GetDT(Db_Type, lStrSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                        if (dtChrg != null && dtChrg.Rows.Count > 0)
                        {
                            // MAX over no rows gives a null, read here as an empty string. It
                            // counts as 0, so the first line becomes 1.
                            if (dtChrg.Rows[0]["MaxSNo"].ToString().Trim() != "")
                                iMaxSNo = System.Convert.ToInt64(dtChrg.Rows[0]["MaxSNo"].ToString().Trim());
                            else
                                iMaxSNo = 0;
                        }

                    }
                    else
                    {
                        lStrSQL = "Select Max(SNo) as MaxSNo from FC_ROOM_TRN_RS1 Where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' and Reg_No = " + C_REG_NO;
                        DataTable dtChrg;
                        dtChrg = objConn.GetDT(Db_Type, lStrSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                        if (dtChrg != null && dtChrg.Rows.Count > 0)
                        {
                            if (dtChrg.Rows[0]["MaxSNo"].ToString().Trim() != "")
                                iMaxSNo = System.Convert.ToInt64(dtChrg.Rows[0]["MaxSNo"].ToString().Trim());
                            else
                                iMaxSNo = 0;
                        }
                    }
                }

                // This increment applies to all paths. On the guest charge path it brings iMaxSNo
                // to intMaxSNo, the registration's highest line plus one.
                iMaxSNo++;

                // A new table, so no guest charge column carries into the room transaction row.
                TmpAdoRecordSet = new System.Collections.Hashtable();

                TmpAdoRecordSet.Add("COMPANY_ID", Company_Id);
                TmpAdoRecordSet.Add("REG_NO", C_REG_NO);
                TmpAdoRecordSet.Add("SNO", iMaxSNo);
                TmpAdoRecordSet.Add("SPLIT_SNO", 0);
                TmpAdoRecordSet.Add("ROOM_NO", C_ROOM_NO);
                TmpAdoRecordSet.Add("TRN_DT", curDt);
                TmpAdoRecordSet.Add("TRN_IND", "C");
                TmpAdoRecordSet.Add("OUTLET_ID", SP_OUTLET_ID);
                TmpAdoRecordSet.Add("REVENUE_ID", C_REV_ID);

                lStrSQL = "SELECT REVENUE_NM FROM FC_REVENUE WHERE COMPANY_ID = '" + fnSqlStr(Company_Id) + "' AND  REVENUE_ID = '" + fnSqlStr(C_REV_ID) + "'";

                string strRevNm;
                strRevNm = objConn.GetStr(Db_Type, lStrSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);
                TmpAdoRecordSet.Add("REVENUE_NM", strRevNm);

                // The foreign amount, currency and rate are written only when the currency
                // differs, ignoring case.
                if (C_ID.Trim().ToUpper() != Base_Currency_Id.Trim().ToUpper())
                {
                    TmpAdoRecordSet.Add("FORN_AMT", TotChrAmt);
                    TmpAdoRecordSet.Add("CURRENCY_ID", C_ID);
                    TmpAdoRecordSet.Add("CONV_RATE", C_CONV_RATE);
                }

                // A debit line for the net amount without tax. The tax lines are posted separately
                // below.
                TmpAdoRecordSet.Add("DRCR_IND", 1);
                TmpAdoRecordSet.Add("AMT", System.Math.Round(NewTotAmt, CurrencyDecLength));
                TmpAdoRecordSet.Add("REF_TRN_TY_ID", "G");
                // Links to the guest charge number. On the reservation and check-in paths this is
                // 0.
                TmpAdoRecordSet.Add("REF_BILL_NO", B_TRN_SNO);
                TmpAdoRecordSet.Add("SPLIT_BILL_SNO", 1);

                // REF_NO is present only on the plain posting path, where a bill number was
                // assigned.
                if (B_BILL_NO != 0)
                {
                    TmpAdoRecordSet.Add("REF_NO", B_BILL_NO);
                }

                TmpAdoRecordSet.Add("TAX_ID", C_REV_ID);

                TmpAdoRecordSet.Add("C_BY", userid);

                System.Text.StringBuilder strCDTField;
                System.Text.StringBuilder strUpdDTField;

                if (Offset_Time_Zone.Trim() == "")
                {
                    strCDTField = new System.Text.StringBuilder();
                    strCDTField.Append("CONVERT(VARCHAR,GETDATE(),101) +' '+ ");
                    strCDTField.Append("CONVERT(VARCHAR,GETDATE(),108)");
                }
                else
                {
                    strCDTField = new System.Text.StringBuilder();
                    strCDTField.Append("(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + Offset_Time_Zone.Trim() + "')) ,101)) +' '+ ");
                    strCDTField.Append("LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + Offset_Time_Zone.Trim() + "')) ,108),8)");
                }

                TmpAdoRecordSet.Add("C_DT", CurDTTM);

                TmpAdoRecordSet.Add("UPDATE_BY", userid);

                if (Offset_Time_Zone.Trim() == "")
                {
                    strUpdDTField = new System.Text.StringBuilder();
                    strUpdDTField.Append("CONVERT(VARCHAR,GETDATE(),101) +' '+ ");
                    strUpdDTField.Append("CONVERT(VARCHAR,GETDATE(),108)");
                }
                else
                {
                    strUpdDTField = new System.Text.StringBuilder();
                    strUpdDTField.Append("(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + Offset_Time_Zone.Trim() + "')) ,101)) +' '+ ");
                    strUpdDTField.Append("LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + Offset_Time_Zone.Trim() + "')) ,108),8)");
                }

                TmpAdoRecordSet.Add("UPDATE_DT", CurDTTM);


                // The default empty narration leaves the A_Nr column out of the row.
                if (AddlNarr != "")
                    TmpAdoRecordSet.Add("A_Nr", AddlNarr);

                // The target table follows the flags: reservation goes to FC_ROOM_TRN_RS, check-in
                // (bCheckIn 1) to FC_ROOM_TRN_RS1, and every other case to FC_ROOM_TRN.
                if (bCreateForReservation == true)
                {
                    lStrSQL = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS", TmpAdoRecordSet);
                }
                else if (bCheckIn == 1)
                {
                    lStrSQL = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN_RS1", TmpAdoRecordSet);
                }
                else
                {
                    lStrSQL = wsInit.cDbUntility.wInsertQry("FC_ROOM_TRN", TmpAdoRecordSet);
                }
                iValT = objConn.InsUpdDel(Db_Type, lStrSQL, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd);

                // Taxes are posted only for a positive final amount under a tax structure. The
                // rate passed is 1 for the base currency and the looked-up rate otherwise.
                if (FinalAmt > 0 && strTaxStructureID != "")
                {
                    TAX_AMT = objTaxCalc.fnTaxCalculation(
                        Db_Type, objSqlCon, objSqlCmd, objOrlCon, objOrlCmd, "G", "F", strTaxStructureID, NewTotAmt, C_REV_ID, curDt, SP_OUTLET_ID, B_TRN_SNO, C_ROOM_NO, C_REG_NO,
                        null, 0, 0.0, 0.0, bCreateForReservation, TaxableAmt, 1, 0, "AUTO", 1, "", (C_ID != Base_Currency_Id ? C_CONV_RATE : 1),
                        (C_ID != Base_Currency_Id ? C_ID : ""), 0, false, "", 0, 0.0, bCheckIn);
                }
                else
                {
                    TAX_AMT = 0;
                }

                // Returns the guest charge number, which is 0 on the reservation and check-in
                // paths, and reports success.
                C_RET_CHR_TRN_NO = B_TRN_SNO;
                return true;
            }
            catch (Exception)
            {
                // Any exception makes this posting return false. Rows and counters written before
                // the failure are not undone here.
                return false;
            }
        }
        #endregion
        #region [fnLogFile]
        /// <summary>
        /// Appends a message to the log file.
        /// </summary>
        /// <param name="Logerrors">The message to log.</param>
        public void fnLogFile(string Logerrors)
        {
            // The folder and the file both sit under the application's base directory, and every
            // call writes to the same LogFile.txt.
            string fileFolder = AppDomain.CurrentDomain.BaseDirectory + "\\LogFile";
            string fileName = AppDomain.CurrentDomain.BaseDirectory + "\\LogFile\\" + "LogFile" + ".txt";
            FileInfo fileInfo = new FileInfo(fileName);
            try
            {
                // The folder is created when it is missing, before the file is checked.
                if (Directory.Exists(fileFolder) == false)
                {
                    Directory.CreateDirectory(fileFolder);
                }
                if (File.Exists(fileName) == false)
                {
                    // A new file starts with a header of its own timestamp and path. Later entries
                    // are appended with a "Date :" prefix taken from the current time.
                    using (StreamWriter sw = File.CreateText(fileName))
                        sw.WriteLine(File.GetLastWriteTime(fileName) + Environment.NewLine + fileName + Environment.NewLine + Logerrors);
                }
                else
                {
                    // The message is appended without a trailing line break, so line breaks
                    // between entries come only from the messages themselves.
                    File.AppendAllText(fileName, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                }
            }
            catch(Exception)
            {
                // The same file is written again here; a second failure is ignored so logging never throws.
                try
                {
                    File.AppendAllText(fileName, "Date :" + DateTime.Now + Environment.NewLine + "Give Access permission to LogFile");
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion
        #endregion
    }
    #endregion
}
#endregion
