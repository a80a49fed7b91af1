/*
 * Posts a channel-manager charge against a reservation as a guest charge row. The charge is a
 * commission charge, or a retention charge in cancel mode, and can be redirected to a bank or
 * tariff-tax revenue. It works through a caller-supplied SqlCommand, so every statement shares
 * that command's connection and any transaction on it. fnSaveGuestCharge adds its own @GC_
 * parameters, reads integration, control and company settings, and fills a Hashtable of column
 * values. wInsertQry or wUpdateQry turns that Hashtable into SQL text. When both tax values are
 * positive, two tax detail rows follow, and a cancel charge may also record an advance through
 * fnSaveAdvanceAmount. Failures come back as the returned message rather than as exceptions.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Text;

namespace ChannelManagerLib
{
    public partial class clsCommonData
    {
        /// <summary>
        /// Returns "" when the charge was written or when the commission flag for this hotel and
        /// channel is not 1. Otherwise it returns the exception message. sCmd must already have an
        /// open connection because it is executed directly. NegativeMode flips the sign of the net,
        /// bill and tax amounts that are written. Refundamt is used only on the cancel-charge path.
        /// </summary>
        public string fnSaveGuestCharge(string MODE, string compId, SqlCommand sCmd, string UserId, string RegNo, string CurrencyId, decimal amt, decimal CgstVal, decimal SgstVal, Boolean NegativeMode, CommonFunction.GreenwichMeanTime objGlobTime, string crHotelCode, string crGdsCode, string crConString, Boolean CancelChrgeMode, string Othercharges, decimal Refundamt)
        {
            string vData = "";
            // The same transaction type is used on the header row, in the UPDATE condition, and on
            // each tax detail row with its serial lookup, which keeps the rows linked.
            string TrnTypeId = "V";
            string qry = "";
            // Both counters stay 0 unless MODE is "NEW", where they are read from FC_TRN_SNO and
            // then incremented.
            long TrnNo = 0; long DispBillNo = 0;
            string Gsno = ""; string ChrgregisNo = "";
            string prefixstr = ""; string RevenueNm = ""; string RevenueName = "";
            // With the value "RS", ROOM_NO is not added. REG_NO and ORG_REG_NO come from RegNo,
            // the party columns are written as NULL, HS_BOY is not added, and the RET_NGT check
            // can apply.
            string @id = "RS";
            string ConvRate = "1"; string Narration = "FENDAVEX online booking"; string userip = "";
            decimal DiscAmt = 0; decimal FinalAmt = 0;
            decimal discper = 0.00m;
            string ForConvRate = ""; string ForCurrConvRate = "";
            string AddCharges = "";
            string AddDiscount = "";
            // These indicators are filled from the FO_CONTROL row further down and keep their zero
            // or empty defaults when that row is missing.
            int IN_FORN_TARIFF_APPL_IND = 0; string IN_TIPS_REVENUE_ID = ""; int GUEST_CHRG_IND = 0; int IN_M12_IND = 0; int IN_Z21_IND = 0; int IN_Q25_IND = 0;
            int IN_S25_IND = 0; int MEMBC_HR_DISCAPPL = 0;
            string ROUNDOF_REVENUE_ID = "";
            int VariablesHotel_IND = 0;
            string Establish_ACC_DT = ""; string BASE_CURRENCY_ID = "";
            string VAL_DECIMAL_LIMIT = "";
            int IN_GST_IND = 0; string IN_BILL_FOLIO_IND = "";
            string strBillFolioInd = "";
            string StatusPaxGSTCFG = "";
            string ComPersent = ""; string ComAmt = "";
            string RetNgtStl = "";
            long RetNgtCnt = 0;
            DataTable GuestgstTb = new DataTable();
            string PartyParticulars = "";
            string L_N = "";
            string CPartyID = "";
            string strGSTNo = "";
            string strGSTNm = ""; // Added for GST Name
            string PRevenue = "";
            string Negative = "";
            string Colchk = "";
            // Loop counter for the two tax detail passes: 0 writes the CGST line and 1 writes the
            // SGST line.
            int itrnno = 0;
            try
            {
                // A null argument becomes DBNull, so the lookups below simply match no rows. All
                // five names are removed again in finally, so the next call on the same command
                // starts without them.
                sCmd.Parameters.AddWithValue("@GC_COMPANY_ID", (object)compId ?? DBNull.Value);
                sCmd.Parameters.AddWithValue("@GC_HOTEL_ID", (object)crHotelCode ?? DBNull.Value);
                sCmd.Parameters.AddWithValue("@GC_CM_ID", (object)crGdsCode ?? DBNull.Value);
                sCmd.Parameters.AddWithValue("@GC_RESERVE_NO", (object)RegNo ?? DBNull.Value);
                // Starts empty and is reassigned before each lookup that filters on REVENUE_ID.
                sCmd.Parameters.AddWithValue("@GC_REVENUE_ID", "");
                prefixstr = "";
                RevenueNm = "";
                string qry1 = "SELECT ISNULL(COMMISSION_IND,0) AS COMMISSION_IND FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID=@GC_COMPANY_ID AND INT_HOTEL_ID=@GC_HOTEL_ID AND CM_ID=@GC_CM_ID AND A_IND=1";
                qry = qry1;
                sCmd.CommandText = qry;
                // Convert.ToInt16 turns a null scalar into 0, so a missing or inactive YYINTM0105
                // row skips all posting and the method returns "".
                int strvalue = Convert.ToInt16(sCmd.ExecuteScalar());
                if (strvalue == 1)
                {
                    // A normal charge takes outlet and revenue from the commission mapping; a
                    // cancel charge takes them from the retention setup.
                    if (CancelChrgeMode == false)
                    {
                        // Only the first active row is used; with no row, prefixstr and RevenueNm
                        // stay empty and the charge is written without outlet or revenue.
                        string str = "SELECT COMMISN_OUT_ID,COMMISN_REV_ID FROM YYINTM0101 (NOLOCK) WHERE COMPANY_ID=@GC_COMPANY_ID AND INT_HOTEL_ID=@GC_HOTEL_ID AND CM_ID=@GC_CM_ID AND A_IND=1";
                        qry = str;
                        sCmd.CommandText = qry;
                        DataTable dtvend1 = new DataTable();
                        SqlDataReader dtreadvend1 = sCmd.ExecuteReader();
                        dtvend1.Load(dtreadvend1);
                        if (dtvend1.Rows.Count > 0)
                        {
                            prefixstr = dtvend1.Rows[0]["COMMISN_OUT_ID"].ToString();
                            RevenueNm = dtvend1.Rows[0]["COMMISN_REV_ID"].ToString();
                        }
                    }
                    else
                    {
                        // The retention revenue id is read first and must be placed in
                        // @GC_REVENUE_ID before the outlet lookup, which filters on it.
                        qry = "SELECT RETENTION_REV_ID FROM FO_MISC_SNO (NOLOCK) WHERE COMPANY_ID=@GC_COMPANY_ID AND MISC_TY_ID='R'";
                        sCmd.CommandText = qry;
                        string outid = Convert.ToString(sCmd.ExecuteScalar());
                        sCmd.Parameters["@GC_REVENUE_ID"].Value = outid;
                        qry = "SELECT OUTLET_ID FROM FC_OUTLET_REVENUE (NOLOCK) WHERE COMPANY_ID=@GC_COMPANY_ID AND REVENUE_ID=@GC_REVENUE_ID";
                        sCmd.CommandText = qry;
                        prefixstr = Convert.ToString(sCmd.ExecuteScalar());
                        RevenueNm = outid;
                    }


                    DataTable dtvend = new DataTable();
                    // The link rows are loaded once and filtered in memory for each Othercharges
                    // value, so only one query runs here.
                    qry = "SELECT REF1_ID,REF2_ID ,INT_LK_TY FROM YYINT_LINK_DT (NOLOCK) WHERE COMPANY_ID=@GC_COMPANY_ID";
                    sCmd.CommandText = qry;
                    SqlDataReader dtreadvend = sCmd.ExecuteReader();
                    dtvend.Load(dtreadvend);
                    // Othercharges values other than the three tested here leave the commission or
                    // retention ids unchanged. A missing link row also leaves the previous ids in
                    // place.
                    if (Othercharges == "BANKCHARGES")
                    {
                        DataRow[] dr1 = dtvend.Select("INT_LK_TY='9'");
                        if (dr1.Length > 0)
                        {
                            RevenueNm = dr1[0]["REF1_ID"].ToString();
                            prefixstr = dr1[0]["REF2_ID"].ToString();
                        }
                    }

                    if (Othercharges == "TARRIFCGST")
                    {
                        DataRow[] dr1 = dtvend.Select("INT_LK_TY='10'");
                        if (dr1.Length > 0)
                        {
                            RevenueNm = dr1[0]["REF1_ID"].ToString();
                            prefixstr = dr1[0]["REF2_ID"].ToString();
                        }
                    }

                    if (Othercharges == "TARRIFSGST")
                    {
                        DataRow[] dr1 = dtvend.Select("INT_LK_TY='11'");
                        if (dr1.Length > 0)
                        {
                            RevenueNm = dr1[0]["REF1_ID"].ToString();
                            prefixstr = dr1[0]["REF2_ID"].ToString();
                        }
                    }



                    #region "ROOM NO"
                    qry = "SELECT BLOCK_ROOM_NO FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@GC_COMPANY_ID AND RESERVE_NO=@GC_RESERVE_NO";
                    sCmd.CommandText = qry;

                    // The room number is read for every charge but written only when the id is not
                    // "RS".
                    string room_no = Convert.ToString(sCmd.ExecuteScalar());
                    #endregion
                    #region "BUSINESS DATE"
                    string returnmsg = ""; string currdtgmt = "";
                    // The GMT helper returns an SQL expression that is evaluated with SELECT. The
                    // first space-separated part of the result becomes the business date, and the
                    // first five characters of the second part become the time. A result with no
                    // space makes strsplit[1] throw, and the outer catch returns that message.
                    currdtgmt = objGlobTime.fnGetGMTTime(compId, crConString, "1");
                    string me = objGlobTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.ISTTIMESTAMP, currdtgmt, ref returnmsg);

                    qry = "SELECT " + me;
                    sCmd.CommandText = qry;
                    string strgmtdt = Convert.ToString(sCmd.ExecuteScalar());
                    string[] strsplit = strgmtdt.Split(' ');
                    string busdt = strsplit[0];
                    string currtime = strsplit[1];
                    currtime = currtime.Substring(0, 5);
                    #endregion

                    // REVENUE_NM stays "" when no revenue id was resolved, and wInsertQry then
                    // writes it as NULL.
                    if (RevenueNm != "")
                    {
                        sCmd.Parameters["@GC_REVENUE_ID"].Value = RevenueNm;
                        qry = "SELECT REVENUE_NM FROM FC_REVENUE (NOLOCK) WHERE COMPANY_ID=@GC_COMPANY_ID AND REVENUE_ID=@GC_REVENUE_ID";
                        sCmd.CommandText = qry;
                        RevenueName = Convert.ToString(sCmd.ExecuteScalar());
                    }
                    #region Settings
                    // ACC_DT moves one day past CUR_DT when AUDIT_IND is 1. The ISNULL wrappers
                    // keep the indicator columns non-null, so the Convert.ToInt32 calls below do
                    // not see an empty value.
                    qry = " SELECT CASE WHEN(AUDIT_IND=1) THEN CONVERT(VARCHAR,DATEADD(D,1,CONVERT(VARCHAR,CUR_DT,23)),23) ELSE CONVERT(VARCHAR,CUR_DT,23) END AS ACC_DT, " +
                              " CONVERT(VARCHAR,CUR_DT,23) CUR_DT,CONVERT(VARCHAR,DATEADD(D,1,CONVERT(VARCHAR,CUR_DT,23)),23) CUR_DT1,ISNULL(FORN_TARIFF_APPL_IND,0) FORN_TARIFF_APPL_IND, " +
                              " TIPS_REVENUE_ID,ISNULL(GUEST_CHRG_IND,0) GUEST_CHRG_IND,ISNULL(M12_IND,0) M12_IND,ISNULL(Z21_IND,0) Z21_IND,ISNULL(Q25_IND,0) Q25_IND,ISNULL(S25_IND,0) S25_IND,  " +
                              " ISNULL(MEMB_CHR_DISC_APPL_IND,0) MEMB_CHR_DISC_APPL_IND,ROUNDOFF_REVENUE_ID,ISNULL(V19_IND,0) V19_IND FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID = @GC_COMPANY_ID";
                    sCmd.CommandText = qry;
                    SqlDataReader dtr = sCmd.ExecuteReader();
                    DataTable dt = new DataTable();
                    dt.Load(dtr);
                    string ACC_DT = "";
                    string strACC_DT = "";
                    string NEXTDATE = "";
                    // With no FO_CONTROL row, every indicator keeps its default of 0 or "", which
                    // turns off the foreign-amount, retention-night and C_IND branches.
                    if (dt.Rows.Count > 0)
                    {
                        ACC_DT = dt.Rows[0]["ACC_DT"].ToString().Trim();
                        strACC_DT = dt.Rows[0]["CUR_DT"].ToString().Trim();
                        NEXTDATE = dt.Rows[0]["CUR_DT1"].ToString().Trim();
                        IN_FORN_TARIFF_APPL_IND = Convert.ToInt32(dt.Rows[0]["FORN_TARIFF_APPL_IND"].ToString().Trim());
                        IN_TIPS_REVENUE_ID = dt.Rows[0]["TIPS_REVENUE_ID"].ToString().Trim();
                        GUEST_CHRG_IND = Convert.ToInt32(dt.Rows[0]["GUEST_CHRG_IND"].ToString().Trim());
                        IN_M12_IND = Convert.ToInt32(dt.Rows[0]["M12_IND"].ToString().Trim());
                        IN_Z21_IND = Convert.ToInt32(dt.Rows[0]["Z21_IND"].ToString().Trim());
                        IN_Q25_IND = Convert.ToInt32(dt.Rows[0]["Q25_IND"].ToString().Trim());
                        MEMBC_HR_DISCAPPL = Convert.ToInt32(dt.Rows[0]["MEMB_CHR_DISC_APPL_IND"].ToString().Trim());
                        IN_S25_IND = Convert.ToInt32(dt.Rows[0]["S25_IND"].ToString().Trim());
                        ROUNDOF_REVENUE_ID = dt.Rows[0]["ROUNDOFF_REVENUE_ID"].ToString().Trim();
                        VariablesHotel_IND = Convert.ToInt32(dt.Rows[0]["V19_IND"].ToString().Trim());
                    }
                    #endregion 
                    #region Company
                    // The base currency is compared with CurrencyId to decide on foreign amounts,
                    // and IN_GST_IND controls whether GST_NO and GST_NM are written.
                    qry = " SELECT ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT,ISNULL(IN_GST_IND,0) IN_GST_IND,ISNULL(BILL_FOLIO_IND,0) BILL_FOLIO_IND  FROM MST_COMPANY (NOLOCK) WHERE COMPANY_ID = @GC_COMPANY_ID";
                    sCmd.CommandText = qry;
                    SqlDataReader dtr13 = sCmd.ExecuteReader();
                    DataTable dt13 = new DataTable(); dt13.Load(dtr13);
                    if (dt13.Rows.Count > 0)
                    {
                        // Establish_ACC_DT receives the base currency id, and it is this variable
                        // that is compared with CurrencyId below.
                        Establish_ACC_DT = dt13.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                        BASE_CURRENCY_ID = dt13.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                        VAL_DECIMAL_LIMIT = dt13.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim();
                        IN_GST_IND = Convert.ToInt32(dt13.Rows[0]["IN_GST_IND"].ToString());
                        IN_BILL_FOLIO_IND = dt13.Rows[0]["BILL_FOLIO_IND"].ToString().Trim();
                    }
                    #endregion 
                    if (MODE == "NEW")
                    {
                        #region "TRNSACTION NO GENERATION"
                        // UPDLOCK with HOLDLOCK keeps the 'G' counter row locked until the
                        // surrounding transaction ends, when sCmd has one. Two concurrent postings
                        // then cannot both read the same numbers before the counter update below
                        // stores the new ones.
                        qry = "SELECT ISNULL(TRN_SNO,0) as TRN_NO, ISNULL(TRN_BILL_NO,0) as DISPLAY_BILL_NO FROM FC_TRN_SNO WITH (UPDLOCK, HOLDLOCK) where COMPANY_ID=@GC_COMPANY_ID and Upper(TRN_TY_ID) = '" + "G" + "'";
                        sCmd.CommandText = qry;
                        SqlDataReader dtrsno = sCmd.ExecuteReader();
                        DataTable dtsno = new DataTable();
                        dtsno.Load(dtrsno);
                        // With no counter row both numbers stay 0, so the first NEW posting gets
                        // transaction and voucher number 1.
                        if (dtsno.Rows.Count > 0 && dtsno != null)
                        {
                            TrnNo = Convert.ToInt64(dtsno.Rows[0]["TRN_NO"].ToString().Trim());
                            DispBillNo = Convert.ToInt64(dtsno.Rows[0]["DISPLAY_BILL_NO"].ToString().Trim());
                        }
                        #endregion
                    }

                    // ConvRate is the fixed text "1", so the conversion rate written is 1 and the
                    // foreign-amount division below leaves the value unchanged.
                    double ConversionRate = ConvRate != "" ? Convert.ToDouble(ConvRate) : 1;

                    #region "HASHTABLE DECLARATION"
                    // Holds column name to value pairs for wInsertQry or wUpdateQry. A key
                    // starting with '#' is written unquoted as a number or expression, and any
                    // other key is written as quoted text.
                    Hashtable htInsCharges = new Hashtable();
                    #endregion
                    if (MODE == "NEW")
                    {
                        #region "VOUCHER NO AND TRN_NO UPDATE"
                        // Each NEW posting takes the stored value plus one; for example, a stored
                        // TRN_SNO of 41 gives CHR_TRN_NO 42.
                        TrnNo = TrnNo + 1;
                        DispBillNo = DispBillNo + 1;
                        #endregion
                        #region "FIELDS ADDING IN HASHTABLE"
                        htInsCharges.Add("COMPANY_ID", compId);
                        htInsCharges.Add("CHR_TRN_TY_ID", TrnTypeId);
                        htInsCharges.Add("#CHR_TRN_NO", TrnNo);
                        htInsCharges.Add("VOUCHER_NO", DispBillNo);
                        htInsCharges.Add("GS_NO", Gsno);
                        htInsCharges.Add("C_BY", UserId);
                        // C_DT keeps the full evaluated timestamp, while TRN_DT and VOUCHER_DT
                        // keep only its date part.
                        htInsCharges.Add("C_DT", strgmtdt);
                        htInsCharges.Add("TRN_DT", busdt);
                        htInsCharges.Add("VOUCHER_DT", busdt);
                    }
                    // The columns from here on are written in both modes, so an UPDATE rewrites
                    // them as well.
                    htInsCharges.Add("OUTLET_ID", prefixstr);
                    // The time is stored with a dot separator, so "14:05" is written as "14.05".
                    htInsCharges.Add("TRN_TM", currtime.Replace(":", "."));
                    htInsCharges.Add("REVENUE_ID", RevenueNm);
                    htInsCharges.Add("REVENUE_NM", RevenueName);
                    if (@id != "RS") htInsCharges.Add("ROOM_NO", room_no);
                    if (@id != "MI")
                    {
                        htInsCharges.Add("REG_NO", RegNo);
                        // An empty RegNo is put in as null for ORG_REG_NO. An empty REG_NO also
                        // ends up as NULL because the query builders write empty text as NULL.
                        if (RegNo != "") htInsCharges.Add("ORG_REG_NO", RegNo); else htInsCharges.Add("ORG_REG_NO", null);
                    }
                    else
                    {
                        htInsCharges.Add("REG_NO", null);
                        htInsCharges.Add("ORG_REG_NO", null);
                    }
                    // The key is added as null first so that the foreign-amount branch can assign
                    // it through the indexer. Hashtable.Add would throw on a second Add with the
                    // same key.
                    htInsCharges.Add("CHR_FORN_AMT", null);
                    htInsCharges.Add("CHR_CURRENCY_ID", CurrencyId);
                    htInsCharges.Add("CHR_CONV_RATE", ConversionRate);
                    htInsCharges.Add("AUDIT_IND", -1);

                    // An empty userip counts as 0 and C_I becomes NULL. Text that is not numeric
                    // makes Convert.ToInt32 throw, which ends the posting with that message.
                    if (Convert.ToInt32(userip == "" ? "0" : userip) != 0) htInsCharges.Add("C_I", userip); else htInsCharges.Add("C_I", null);
                    // Narration is cut to at most 120 characters.
                    if (Narration.Length >= 120) htInsCharges.Add("NARRATION", Narration.Substring(0, 120)); else htInsCharges.Add("NARRATION", Narration);
                    htInsCharges.Add("DISCOUNT_AMT", DiscAmt);
                    if (discper > 0) htInsCharges.Add("DISC_PER", discper); else htInsCharges.Add("DISC_PER", "0.00");
                    // NET_AMT is the pre-tax amount; with DiscAmt at 0 it equals amt.
                    decimal NET_AMT = amt - DiscAmt;
                    decimal BILL_AMT = FinalAmt;
                    decimal ForconvRate = ForConvRate != "" ? Convert.ToDecimal(ForConvRate) : 0;
                    decimal ForcurrrConvRate = ForCurrConvRate != "" ? Convert.ToDecimal(ForCurrConvRate) : 0;
                    string OrgAmt = AddCharges;
                    string OrgDiscAmt = AddDiscount;
                    if (NegativeMode == true)  // Modified For negative Values 
                    {
                        NET_AMT = NET_AMT * -1;
                    }
                    // BILL_AMT is the tax-inclusive total: 1000 + 90 CGST + 90 SGST gives 1180.
                    // With NegativeMode it becomes -1180, and NET_AMT becomes -1000.
                    BILL_AMT = amt + CgstVal + SgstVal;

                    if (NegativeMode == true)  // Modified For negative Values 
                    {
                        BILL_AMT = BILL_AMT * -1;
                        ForconvRate = ForconvRate * -1;
                        ForcurrrConvRate = ForcurrrConvRate * -1;
                    }
                    if (OrgAmt != "" && NegativeMode == true)
                    {
                        OrgAmt = (Convert.ToDouble(OrgAmt) * -1).ToString().Trim();
                    }
                    // Foreign amounts are filled only when foreign tariff is enabled, ForConvRate
                    // has a value and the charge currency differs from the base currency. Each is
                    // divided by ConversionRate and rounded to four decimals.
                    if (IN_FORN_TARIFF_APPL_IND == 1 && ForConvRate != "")
                    {
                        if (Establish_ACC_DT != CurrencyId)
                        {
                            htInsCharges["CHR_FORN_AMT"] = Math.Round(Convert.ToDecimal(NET_AMT) / Convert.ToDecimal(ConversionRate), 4);
                            // BILL_FORN_AMT has no placeholder, so the indexer adds it here and
                            // the column is otherwise left out of the statement.
                            htInsCharges["BILL_FORN_AMT"] = Math.Round(Convert.ToDecimal(BILL_AMT) / Convert.ToDecimal(ConversionRate), 4);
                        }
                    }

                    htInsCharges.Add("AMT", NET_AMT);

                    // ORG_AMT and ORG_DISCOUNT_AMT carry the original amounts only when the bill
                    // folio flag is "1" and the pax GST setting is not "1"; otherwise both are
                    // written as NULL.
                    if (strBillFolioInd == "1" && StatusPaxGSTCFG != "1" && OrgAmt != "") htInsCharges.Add("ORG_AMT", OrgAmt); else htInsCharges.Add("ORG_AMT", null);
                    if (strBillFolioInd == "1" && StatusPaxGSTCFG != "1" && OrgDiscAmt != "") htInsCharges.Add("ORG_DISCOUNT_AMT", OrgDiscAmt); else htInsCharges.Add("ORG_DISCOUNT_AMT", null);
                    htInsCharges.Add("STATUS", "1");
                    // FINAL_AMT is the signed tax-inclusive total, while AMT holds the signed
                    // pre-tax amount.
                    htInsCharges.Add("FINAL_AMT", BILL_AMT);

                    // Empty or "0" commission values are stored as "0.00" rather than NULL.
                    if (ComPersent != "" && ComPersent != "0") htInsCharges.Add("COM_PER", ComPersent); else htInsCharges.Add("COM_PER", "0.00");
                    if (ComAmt != "" && ComAmt != "0") htInsCharges.Add("COM_AMT", ComAmt); else htInsCharges.Add("COM_AMT", "0.00");
                    htInsCharges.Add("UPDATE_BY", UserId);
                    htInsCharges.Add("UPDATE_DT", strgmtdt);
                    if (strBillFolioInd == "1") htInsCharges.Add("#MM_IND", "1"); else htInsCharges.Add("#MM_IND", null);
                    htInsCharges.Add("RET_NGT", null);
                    // RET_NGT stays NULL unless the S25 flag is 1, the id is TR or RS, RetNgtStl
                    // is "1" and the count is positive.
                    if (IN_S25_IND == 1 && (@id == "TR" || @id == "RS"))
                    {
                        if (RetNgtStl == "1" && RetNgtCnt > 0)
                        {
                            htInsCharges["RET_NGT"] = RetNgtCnt;
                        }
                    }
                    string strGSTNM = "";
                    // When several checked rows carry a GST name, the last one in table order is
                    // the one written.
                    if (GuestgstTb != null && GuestgstTb.Rows.Count > 0)
                    {
                        int irowcnt = 0;
                        for (irowcnt = 0; irowcnt < GuestgstTb.Rows.Count; irowcnt++)
                        {
                            if (GuestgstTb.Rows[irowcnt]["CHK"].ToString().Trim() == "1")
                            {
                                if (GuestgstTb.Rows[irowcnt]["GSTNM"].ToString().Trim() != "")
                                    strGSTNM = GuestgstTb.Rows[irowcnt]["GSTNM"].ToString().Trim();
                            }
                        }
                        htInsCharges.Add("#SET_GST", "left('" + strGSTNM + "',40)");  // Reduce Max length 40

                    }
                    // Party and GST identity columns are written only for MI or CO ids. For other
                    // ids, L_N and the party columns are written as NULL and the GST columns are
                    // left out.
                    if (@id == "MI" || @id == "CO")
                    {
                        if (MEMBC_HR_DISCAPPL == 2 && PartyParticulars == "1")
                        {
                            htInsCharges.Add("L_N", L_N);
                            htInsCharges.Add("PARTY_TY_ID", null); htInsCharges.Add("PARTY_ID", null);
                        }
                        else if (MEMBC_HR_DISCAPPL == 2 && PartyParticulars == "2")
                        {
                            htInsCharges.Add("PARTY_TY_ID", "C");
                            htInsCharges.Add("PARTY_ID", CPartyID);
                        }
                        if (IN_GST_IND == 1)
                        {
                            htInsCharges.Add("GST_NO", strGSTNo);
                            htInsCharges.Add("GST_NM", strGSTNm);
                        }
                    }
                    else
                    {
                        htInsCharges.Add("L_N", null);
                        htInsCharges.Add("PARTY_TY_ID", null); htInsCharges.Add("PARTY_ID", null);
                    }
                    if (@id == "TR")
                    {
                        if (PRevenue != "") htInsCharges.Add("HS_BOY", PRevenue); else htInsCharges.Add("HS_BOY", null);
                    }
                    // L_TY is added only when Negative is "1"; otherwise the column is not part of
                    // the statement.
                    if (Negative.Trim() == "1")
                        htInsCharges.Add("L_TY", "1");
                    htInsCharges.Add("C_IND", null);
                    // C_IND is written as NULL unless the V19 flag is 1 and Colchk is "1".
                    if (VariablesHotel_IND == 1)
                    {
                        if (Colchk == "1")
                            htInsCharges["C_IND"] = "1";
                    }
                    #endregion
                    #region "DML QUERY" 
                    // NEW inserts a new header. Any other mode updates the header matched by
                    // company, transaction type and Gsno as CHR_TRN_NO.
                    if (MODE == "NEW")
                        qry = wInsertQry("FC_GUEST_CHR", htInsCharges);
                    else
                    {
                        string strWhere = " COMPANY_ID = @GC_COMPANY_ID AND CHR_TRN_TY_ID = '" + TrnTypeId + "' AND CHR_TRN_NO = " + Gsno + " ";
                        qry = wUpdateQry("FC_GUEST_CHR", htInsCharges, strWhere);
                    }
                    sCmd.CommandText = qry; int iResult = sCmd.ExecuteNonQuery();
                    // In NEW mode this stores the numbers just used, so the next posting continues
                    // from them. The lock taken when they were read is still held if sCmd has a
                    // transaction.
                    sCmd.CommandText = "UPDATE FC_TRN_SNO set TRN_SNO=" + TrnNo + " , TRN_BILL_NO=" + DispBillNo + " where COMPANY_ID=@GC_COMPANY_ID and Upper(TRN_TY_ID) = '" + "G" + "'";
                    sCmd.ExecuteNonQuery();
                    #endregion

                    #region "UPDATE GUEST TAX"

                    // Tax detail rows are written only when both CGST and SGST are positive; a
                    // charge with only one tax gets no detail rows.
                    if (CgstVal > 0 && SgstVal > 0)
                    {
                        string SR_NO = "";

                        for (itrnno = 0; itrnno < 2; itrnno++)
                        {
                            string taxid = "";
                            // The tax reference picks the commission tax or the cancel-charge tax,
                            // matching the revenue path chosen for the header.
                            if (itrnno == 0)
                            {
                                if (CancelChrgeMode == false)
                                    taxid = "CommissionCGST";
                                else
                                    taxid = "Cancelchrcgst";
                            }
                            else if (itrnno == 1)
                            {
                                if (CancelChrgeMode == false)
                                    taxid = "CommissionSGST";
                                else
                                    taxid = "Cancelchrsgst";
                            }
                            // Rows[0] throws when FO_TAX has no row for this reference. The outer
                            // catch then returns the message, while the header already executed on
                            // sCmd stays unless the caller's transaction is rolled back.
                            qry = "SELECT TAX_ID,REVENUE_ID FROM FO_TAX (NOLOCK) WHERE COMPANY_ID=@GC_COMPANY_ID AND T_REF_ID = '" + taxid + "'";
                            DataTable dtTAX = new DataTable();
                            sCmd.CommandText = qry;
                            SqlDataReader dtr1 = sCmd.ExecuteReader();
                            dtTAX.Load(dtr1);
                            // RevenueNm and RevenueName are overwritten with the tax revenue here,
                            // after the header has already been written with the charge revenue.
                            RevenueNm = dtTAX.Rows[0]["REVENUE_ID"].ToString().Trim();
                            SR_NO = dtTAX.Rows[0]["TAX_ID"].ToString().Trim();

                            sCmd.Parameters["@GC_REVENUE_ID"].Value = RevenueNm;
                            qry = "SELECT REVENUE_NM FROM FC_REVENUE (NOLOCK) WHERE COMPANY_ID=@GC_COMPANY_ID AND REVENUE_ID=@GC_REVENUE_ID";
                            sCmd.CommandText = qry;
                            RevenueName = Convert.ToString(sCmd.ExecuteScalar());

                            // The detail serial continues after the highest existing one for this
                            // header, so a fresh header gets 1 for CGST and 2 for SGST.
                            qry = " SELECT ISNULL(MAX(TRN_SNO),0)+1 AS TRN_SNO FROM FC_GUEST_CHR_DET (NOLOCK) WHERE COMPANY_ID=@GC_COMPANY_ID AND CHR_TRN_TY_ID='" + TrnTypeId + "' AND CHR_TRN_NO=" + TrnNo + "";
                            sCmd.CommandText = qry;
                            string TRN_SNO = Convert.ToString(sCmd.ExecuteScalar());
                            decimal Tax_P = 0;
                            if (itrnno == 0)
                                Tax_P = (amt / CgstVal);
                            else if (itrnno == 1)
                                Tax_P = (amt / SgstVal);
                            #region "HASHTABLE DECLARATION"
                            Hashtable htGuestChrDet = new Hashtable();
                            #endregion
                            htGuestChrDet.Add("COMPANY_ID", compId);
                            htGuestChrDet.Add("CHR_TRN_TY_ID", TrnTypeId);
                            htGuestChrDet.Add("CHR_TRN_NO", TrnNo);
                            htGuestChrDet.Add("TRN_SNO", TRN_SNO);
                            htGuestChrDet.Add("ITEM_ID", null);
                            // SR_NO is always written as the number 1, while the tax id read above
                            // goes into TAX_ID.
                            htGuestChrDet.Add("#SR_NO", 1);
                            htGuestChrDet.Add("OUTLET_ID", prefixstr);
                            htGuestChrDet.Add("REVENUE_ID", RevenueNm);
                            htGuestChrDet.Add("REVENUE_NM", RevenueName);
                            htGuestChrDet.Add("TAX_ID", SR_NO);
                            // Only the tax written in this pass is negated, after the positive
                            // check above, so both passes still run. The negated values remain in
                            // CgstVal and SgstVal after the loop.
                            if (NegativeMode == true)  // Modified For negative Values 
                            {
                                if (itrnno == 0)
                                    CgstVal = (CgstVal * -1);
                                else if (itrnno == 1)
                                    SgstVal = (SgstVal * -1);
                            }
                            if (itrnno == 0)
                                htGuestChrDet.Add("#TAX_AMT", CgstVal);
                            else if (itrnno == 1)
                                htGuestChrDet.Add("#TAX_AMT", SgstVal);

                            // T_AM holds the unsigned base amount even in NegativeMode; for amt
                            // 1000 and CGST 90 with NegativeMode, TAX_AMT is -90 and T_AM is 1000.
                            htGuestChrDet.Add("#T_AM", amt);
                            if (Tax_P != 0) htGuestChrDet.Add("#T_P", Tax_P.ToString("0.00"));
                            htGuestChrDet.Add("TRN_DT", busdt);


                            qry = wInsertQry("FC_GUEST_CHR_DET", htGuestChrDet);

                            sCmd.CommandText = qry; iResult = sCmd.ExecuteNonQuery();

                        }
                    }
                    #endregion

                    #region CANCELCHARGE
                    // A cancel charge may also record the refund as an advance amount against the
                    // same reservation.
                    if (CancelChrgeMode)
                    {
                        #region FO_RESERVE
                        // Errors in this block, including a missing FO_RESERVE row at Rows[0], are
                        // rethrown to the outer catch and returned as the message.
                        try
                        {
                            qry = "SELECT GUEST1_NM,ISNULL(DEPOSIT_AMT,0) AS DEPOSIT_AMT FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@GC_COMPANY_ID AND RESERVE_NO=@GC_RESERVE_NO";
                            sCmd.CommandText = qry;
                            DataTable dtcxl = new DataTable();
                            SqlDataReader dtrcxl = sCmd.ExecuteReader();
                            dtcxl.Load(dtrcxl);
                            string guestname = dtcxl.Rows[0]["GUEST1_NM"].ToString().Trim();
                            decimal depoamt = Convert.ToDecimal(dtcxl.Rows[0]["DEPOSIT_AMT"].ToString().Trim());
                            int IN_D1_IND = 0;
                            sCmd.CommandText = "SELECT ISNULL(D1_IND,0) AS D1_IND FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID=@GC_COMPANY_ID AND INT_HOTEL_ID=@GC_HOTEL_ID AND CM_ID=@GC_CM_ID AND A_IND=1";
                            // The D1 flag is read from the same active YYINTM0105 row as the
                            // commission flag; no row gives 0 and skips the advance.
                            IN_D1_IND = Convert.ToInt16(sCmd.ExecuteScalar());
                            if (IN_D1_IND == 1 && depoamt > 0)
                            {
                                decimal remaingamt = (depoamt - (amt + CgstVal + SgstVal));
                                // The advance uses the same command, with the @GC_ parameters
                                // still attached, and passes Refundamt formatted with two
                                // decimals. It is recorded only when the D1 flag is 1 and the
                                // reservation has a positive deposit.
                                fnSaveAdvanceAmount(compId, sCmd, crConString, guestname, busdt, RegNo, Refundamt.ToString("0.00"), CurrencyId, UserId, true);
                            }

                        }
                        catch (Exception ex)
                        {
                            throw;
                        }
                        #endregion
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Only the message is reported. Statements that already ran on sCmd are not undone
                // here, so the caller's transaction handling decides whether partial rows stay.
                vData = ex.Message;
            }
            finally
            {
                if (sCmd != null)
                {
                    // Parameters are removed by name, so any parameters the caller added to sCmd
                    // are left untouched.
                    foreach (string pName in new string[] { "@GC_COMPANY_ID", "@GC_HOTEL_ID", "@GC_CM_ID", "@GC_RESERVE_NO", "@GC_REVENUE_ID" })
                    {
                        if (sCmd.Parameters.Contains(pName)) sCmd.Parameters.RemoveAt(pName);
                    }
                }
            }
            // The caller treats "" as success or as a skipped posting; any other text is an error
            // message.
            return vData;
        }


        #region "COMMON FUNCTIONS"
        //Common Query For Insert
        //htTable: contains the entire Columns with Values. 
        // # to the columns which have only numerical values      
        private string wInsertQry(string strTableName, Hashtable htTable)
        {

            // Builds the column list and the value list in the same pass over the Hashtable, so
            // they stay aligned even though Hashtable enumeration order is unspecified.
            string strColumn = "";
            string sData = "";
            string strToken = "";
            string strColumns = "";
            string strValues = "";
            string strChkVal = "";


            StringBuilder strQry = new StringBuilder();
            foreach (DictionaryEntry de in htTable)
            {
                strColumn = de.Key.ToString();

                // A null value is written as SQL NULL whatever the key's prefix.
                if (de.Value != null)
                {
                    sData = de.Value.ToString();
                    // wTrim replaces quote characters with spaces unless the text contains
                    // "LEFT(".
                    sData = wTrim(sData);
                }
                else
                {
                    sData = null;

                }
                strChkVal = sData;

                // The key must be non-empty. A leading '#' means the value is written without
                // quotes, and the '#' is removed from the column name.
                strToken = strColumn.Substring(0, 1);
                if (strToken != "#" && sData != null)
                {
                    sData = sData.Replace("\"", " ").Replace("'", " ");
                }

                strColumn = strColumn.Replace("#", "");
                // The first entry starts both lists without a leading comma, and later entries
                // append ",name" and ",value". For example {"A":"x","#B":5} gives INSERT INTO
                // T(A,B) VALUES ('x',5), in enumeration order.
                if (strColumns.Trim() == "")
                {
                    if (strToken.Trim() == "#")
                    {
                        // A numeric value that is empty or only whitespace becomes NULL instead of
                        // an empty literal.
                        if (sData != null && sData.Trim().Length > 0)
                        {
                            strColumns = strColumn;
                            strValues = sData;
                        }
                        else
                        {
                            strColumns = strColumn;
                            strValues = "NULL";
                        }
                    }
                    else
                    {
                        // A single space is kept as ' ' rather than NULL. That covers a value that
                        // was a lone quote character, because the replacement turns it into one
                        // space.
                        if (sData == " ")
                        {
                            strColumns = strColumn;
                            strValues = "'" + sData + "'";
                        }
                        else
                            if (sData != null && sData.Trim().Length > 0)
                            {
                                strColumns = strColumn;
                                strValues = "'" + sData + "'";
                            }
                            else
                            {
                                strColumns = strColumn;
                                strValues = "NULL";
                            }
                    }
                }
                else
                {
                    if (strToken.Trim() == "#")
                    {
                        if (sData != null && sData.Trim().Length > 0)
                        {
                            strColumns = strColumns + "," + strColumn;
                            strValues = strValues + "," + sData;
                        }
                        else
                        {
                            strColumns = strColumns + "," + strColumn;
                            strValues += ",NULL";
                        }
                    }
                    else
                    {
                        if (sData == " ")
                        {
                            strColumns = strColumns + "," + strColumn;
                            strValues = strValues + ",'" + sData + "'";
                        }
                        else
                            if (sData != null && sData.Trim().Length > 0)
                            {
                                strColumns = strColumns + "," + strColumn;
                                strValues = strValues + ",'" + sData + "'";
                            }
                            else
                            {
                                strColumns = strColumns + "," + strColumn;
                                strValues += ",NULL";
                            }
                    }
                }
            }
            // The result is plain SQL text with the values embedded; the caller runs it as the
            // CommandText of sCmd.
            strQry.Append("INSERT INTO ");
            strQry.Append(strTableName);
            strQry.Append("(");
            strQry.Append(strColumns);
            strQry.Append(")");
            strQry.Append(" VALUES ");
            strQry.Append("(");
            strQry.Append(strValues);
            strQry.Append(")");
            string strData = strQry.ToString();
            return strData;

        }


        //Common Query For Update
        //htTable: contains the entire Columns with Values. 
        // # to the columns which have only numerical values
        private string wUpdateQry(string strTableName, Hashtable htTable, string strWhereCond)
        {

            // Produces "name=value" pairs with the same quoting rules as wInsertQry: '#' keys
            // unquoted, other keys quoted, and empty or null values written as NULL.
            string strColumn = "";
            string sData = "";
            string strToken = "";
            string strcolumnname = "";
            string strValues = "";

            StringBuilder strQry = new StringBuilder();
            foreach (DictionaryEntry de in htTable)
            {
                strColumn = de.Key.ToString();

                if (de.Value != null)
                {
                    sData = de.Value.ToString();
                    sData = wTrim(sData);
                }
                else
                {
                    sData = null;
                }
                // The key must be non-empty, and its first character decides quoting in the same
                // way as in wInsertQry.
                strToken = strColumn.Substring(0, 1);
                if (strToken != "#" && sData != null)
                {
                    sData = sData.Replace("\"", " ").Replace("'", " ");
                }

                strColumn = strColumn.Replace("#", "");
                // The first pair starts the SET list without a comma, and later pairs are appended
                // after a comma.
                if (strValues.Trim() == "")
                {
                    if (strToken.Trim() == "#")
                    {
                        if (sData != null && sData.Trim().Length > 0)
                        {
                            strValues = strColumn + "=" + sData;
                        }
                        else
                        {
                            strValues = strColumn + "=NULL";
                        }
                    }
                    else
                    {
                        // As in the insert builder, a value reduced to a single space is stored as
                        // ' ' while empty text becomes NULL.
                        if (sData == " ")
                        {
                            strValues = strColumn + "= '" + sData + "'";
                        }
                        else
                            if (sData != null && sData.Trim().Length > 0)
                            {
                                strValues = strColumn + "= '" + sData + "'";
                            }
                            else
                            {
                                strValues = strColumn + "= NULL";
                            }
                    }
                }
                else
                {
                    if (strToken.Trim() == "#")
                    {
                        strcolumnname = strcolumnname + "," + strColumn;
                        if (sData != null && sData.Trim().Length > 0)
                        {
                            strValues = strValues + "," + strColumn + "=" + sData;
                        }
                        else
                        {
                            strValues = strValues + "," + strColumn + "=NULL";
                        }
                    }
                    else
                    {
                        strcolumnname = strcolumnname + "," + strColumn;
                        if (sData == " ")
                        {
                            strValues = strValues + "," + strColumn + "= '" + sData + "'";
                        }
                        else
                            if (sData != null && sData.Trim().Length > 0)
                            {
                                strValues = strValues + "," + strColumn + "= '" + sData + "'";
                            }
                            else
                            {
                                strValues = strValues + "," + strColumn + "= NULL";
                            }
                    }
                }
            }
            strQry.Append("UPDATE ");
            strQry.Append(strTableName);
            strQry.Append(" SET ");
            strQry.Append(strValues);
            // An empty or whitespace condition produces an UPDATE with no WHERE clause, which
            // applies to every row of the table.
            if (strWhereCond.Trim().Length > 0)
            {
                strQry.Append(" WHERE ");
                strQry.Append(strWhereCond);
            }

            string strData = strQry.ToString();
            return strData;

        }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a quoted SQL literal. Text
        /// containing "LEFT(" is returned unchanged.
        /// </summary>
        public static string wTrim_New(string sData)
        {
            if (sData.Contains("LEFT(") == false)
            {
                sData = sData.Replace("'", "''");
            }
            return sData;
        }

        /// <summary>
        /// Replaces double and single quotes with spaces, so "it's" becomes "it s". The check for
        /// "LEFT(" is case-sensitive, so only an uppercase LEFT( expression is passed through
        /// unchanged.
        /// </summary>
        public static string wTrim(string sData)
        {
            if (sData.Contains("LEFT(") == false)
            {
                sData = sData.Replace("\"", " ");
                sData = sData.Replace("'", " ");
            }
            return sData;
        }
        #endregion 
    }
}
