using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using ChannelManagerLib.DAL;
using DBCon = ChannelManagerLib.DAL.DBCon;
using Util = ChannelManagerLib.DAL.Util;
using System.Xml;

namespace CommonFunction
{
    /// <summary>
    /// Holds a single piece of per-instance state, Ret_Orig_BillNo. It links bill creation to the
    /// checkout step, so the public entry method must run the two in that order on the same
    /// instance.
    /// </summary>
    public class CreateBillAndSettle
    {
        /// <summary>
        /// Static, so every instance in the process shares one lock around the log file's existence
        /// check and write. Two threads cannot then both create the file or interleave their
        /// appends.
        /// </summary>
        private static readonly object logFileLock = new object();
        /// <summary>
        /// Written by fnCreateBill: it gets the new internal bill number after the bill row is
        /// inserted, and goes back to 0 on each failure path there. Read by fnCreateBillAndSettle
        /// after the billing loop to choose between checkout and "Error 4". When several guest
        /// splits are billed in one run, the value left is the last split's bill number.
        /// </summary>
        long Ret_Orig_BillNo = 0;
        /// <summary>
        /// Returns a Hashtable with "ErrMsg" and "StatusMsg" ("Success" or "Failed"). Every early
        /// exit adds both keys once and returns at once, because Hashtable.Add throws on a repeated
        /// key. The checks run in a fixed order: company, approval status, departure date,
        /// company-split charges, per-split balances, then billing, the pending-charge recount and
        /// checkout.
        /// </summary>
        public Hashtable fnCreateBillAndSettle(string LocCompId, string RegNo, string strConnStr)
        {
            Hashtable htParms = new Hashtable();
            string strSqlQry = "";
            string SessionNm = "";
            int Status = 0;
            string GmtDtTm = "";
            string GmtMin = "";
            string NewTimeStamp = "";
            string GmtDt = "";
            string GmtTm = "";
            DateTime CurDtTm;
            string OutputValue = "";

            // Default split number. It is used when the stay has no guest-type FO_BS_CHK rows, in
            // which case a single bill is made for split 1.
            int BS = 1;
            try
            {
                DBCon objCon = new DBCon(strConnStr);
                // RegNo is concatenated unquoted into every query below, so it is first normalised
                // to plain integer text; for example "007" becomes "7". Empty or non-numeric input
                // makes long.Parse throw, and the catch at the end turns that into the generic
                // failure message.
                RegNo = long.Parse(RegNo).ToString();
                // Throws ArgumentException when the id is not in MST_COMPANY. That exception is
                // caught below, so the caller sees only the generic "Contact System Administrator"
                // message and the real reason goes to the log file.
                fnCheckCompanyId(objCon, LocCompId);
                GreenwichMeanTime objGmt = new GreenwichMeanTime();

                // GmtDtTm is later passed as glbalTm to fnCreateAdjAndCheckOut, where it is placed
                // inside SWITCHOFFSET(SYSDATETIMEOFFSET(), ...) as the time-zone offset text.
                GmtDtTm = objGmt.fnGetGMTTime(LocCompId, strConnStr, "1");
                // The result is SQL expression text, evaluated on the next line by the server.
                // GmtMin is filled by reference here and later reused as the error-text slot for
                // the checkout call.
                NewTimeStamp = objGmt.fnGetGMT(GreenwichMeanTime.wGMT.wYYYYMMDDHHMMSS, GmtDtTm, ref GmtMin);

                // Lets the database evaluate the expression, so the current date-time comes back
                // as text in the server's format.
                strSqlQry = "SELECT " + NewTimeStamp + " AS CURRDT ";
                GmtDt = objCon.Getstringvalue(strSqlQry);
                // Convert.ToDateTime throws if the server text is not a date; the outer catch then
                // reports the generic failure.
                CurDtTm = Convert.ToDateTime(GmtDt);

                // GmtTm takes everything before the first space, which is the date part of a "date
                // time" value. It is used as the account date (AccDt) for billing and checkout and
                // as today's date in the departure check.
                String[] parts = GmtDt.Split(' ');
                GmtTm = parts[0];

                // SessionNm here holds the short name of the company's base currency. It is used
                // only to label the refund and payment amounts in the messages below.
                strSqlQry = "SELECT SHRT_NM FROM MST_CURRENCY WHERE CURRENCY_ID = (SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID='" + LocCompId + "')";
                SessionNm = objCon.Getstringvalue(strSqlQry);

                // An empty result leaves Status at 0, which allows checkout. Only the value 1
                // blocks it, with the "not approved" message.
                strSqlQry = "SELECT ISNULL(STATUS,0) AS STATUS FROM AAFC0M0903 WHERE COMPANY_ID='" + LocCompId + "' AND RG_NO=" + RegNo;
                string valueStatus = objCon.Getstringvalue(strSqlQry).ToString();
                if (valueStatus != "") Status = Convert.ToInt16(valueStatus);
                if (Status == 1)
                {
                    htParms.Add("ErrMsg", "Your self Checkout request is still not approved by Front Office. Please contact them");
                    htParms.Add("StatusMsg", "Failed");
                    return htParms;
                }

                // DEPARTURE_DT is formatted with style 111 (yyyy/mm/dd), so only the date is
                // compared. When the stay has no FO_CHECKIN row, every balance check below is
                // skipped and billing still goes ahead.
                strSqlQry = "SELECT ISNULL(BS,0) AS BS, CONVERT(VARCHAR,DEPARTURE_DT,111) DEPARTURE_DT FROM FO_CHECKIN WHERE COMPANY_ID='" + LocCompId + "' AND REG_NO=" + RegNo;
                DataTable tblBS = objCon.GetDatatable(strSqlQry);

                int iBS = 0;
                string DepartureDt = "";
                DateTime DDt;
                if (tblBS.Rows.Count > 0)
                {
                    iBS = Convert.ToInt16(tblBS.Rows[0]["BS"].ToString().Trim());
                    DepartureDt = tblBS.Rows[0]["DEPARTURE_DT"].ToString().Trim();
                    DDt = Convert.ToDateTime(DepartureDt);

                    // This is true whenever the two dates differ in either direction, so only a
                    // departure date equal to the current GMT date passes. Example: a departure
                    // one day later than today is rejected with that date shown as dd/MM/yyyy.
                    if (DDt > Convert.ToDateTime(GmtTm) || DDt < Convert.ToDateTime(GmtTm))
                    {
                        htParms.Add("ErrMsg", "Checkout is on " + DDt.ToString("dd/MM/yyyy") + ". Please contact Front Office for change in Departure.");
                        htParms.Add("StatusMsg", "Failed");
                        return htParms;
                    }

                    // A positive BS marks a stay whose charges are divided into split bills listed
                    // in FO_BS_CHK; each split is then checked on its own. Otherwise the whole
                    // stay's unbilled charges are netted once in the else branch.
                    if (iBS > 0)
                    {
                        // First pass, over company-type ('C') splits only: any unbilled charge row
                        // on such a split blocks checkout whatever its amount, because those
                        // charges must be billed by the front office.
                        strSqlQry = "SELECT ISNULL(BS,0) AS BS FROM FO_BS_CHK WHERE COMPANY_ID='" + LocCompId + "' AND G_TY='C' AND REG_NO=" + RegNo;
                        DataTable tblBSChk = objCon.GetDatatable(strSqlQry);
                        if (tblBSChk.Rows.Count > 0)
                        {
                            for (int i = 0; i < tblBSChk.Rows.Count; i++)
                            {
                                BS = Convert.ToInt16(tblBSChk.Rows[i]["BS"].ToString().Trim());
                                int cnt = 0;
                                strSqlQry = "SELECT COUNT(*) FROM FC_ROOM_TRN WHERE COMPANY_ID='" + LocCompId + "' AND REG_NO=" + RegNo + " AND SPLIT_BILL_SNO=" + BS + " AND BILL_NO IS NULL";
                                cnt = Convert.ToInt16(objCon.Getstringvalue(strSqlQry).ToString());
                                if (cnt > 0)
                                {
                                    htParms.Add("ErrMsg", "Contact 'Front Office' to clear company charges and approve for Checkout");
                                    htParms.Add("StatusMsg", "Failed");
                                    return htParms;
                                }
                            }
                        }

                        // Second pass, over every split row of any type: each split's unbilled
                        // debits and credits are netted, and any nonzero balance stops checkout
                        // with a refund or payment message.
                        strSqlQry = " SELECT ISNULL(BS,0) AS BS FROM FO_BS_CHK WHERE COMPANY_ID='" + LocCompId + "' AND REG_NO=" + RegNo;
                        tblBSChk = new DataTable();
                        tblBSChk = objCon.GetDatatable(strSqlQry);
                        if (tblBSChk.Rows.Count > 0)
                        {
                            for (int i = 0; i < tblBSChk.Rows.Count; i++)
                            {
                                BS = Convert.ToInt16(tblBSChk.Rows[i]["BS"].ToString().Trim());
                                int cnt = 0;
                                strSqlQry = "SELECT DRCR_IND,SUM(AMT) as AMT FROM FC_ROOM_TRN WHERE COMPANY_ID='" + LocCompId + "' AND REG_NO=" + RegNo + " AND SPLIT_BILL_SNO=" + BS + " AND BILL_NO IS NULL GROUP BY DRCR_IND";
                                DataTable tblBillAmt = objCon.GetDatatable(strSqlQry);
                                if (tblBillAmt.Rows.Count > 0)
                                {
                                    decimal Dramt = 0;
                                    decimal cramt = 0;
                                    decimal TotBillAmt = 0;

                                    int drcr = 0;
                                    // DRCR_IND 1 counts as a debit; every other value is treated
                                    // as a credit.
                                    for (int j = 0; j < tblBillAmt.Rows.Count; j++)
                                    {
                                        drcr = Convert.ToInt16(tblBillAmt.Rows[j]["DRCR_IND"].ToString().Trim());
                                        if (drcr == 1) Dramt += Convert.ToDecimal(tblBillAmt.Rows[j]["AMT"].ToString().Trim());
                                        else cramt += Convert.ToDecimal(tblBillAmt.Rows[j]["AMT"].ToString().Trim());
                                    }

                                    // Example: debits 1500 and credits 1200 give 300, so the guest
                                    // is asked to pay 300. Credits 1500 against debits 1200 give
                                    // -300, and the refund message prints the negative figure as
                                    // it is. Only an exact zero lets the loop continue.
                                    TotBillAmt = Dramt - cramt;
                                    if (TotBillAmt < 0)
                                    {
                                        htParms.Add("ErrMsg", "Refund of " + SessionNm + " " + TotBillAmt + " to be made. Please Contact 'Front Office");
                                        htParms.Add("StatusMsg", "Failed");
                                        return htParms;
                                    }
                                    if (TotBillAmt > 0)
                                    {
                                        htParms.Add("ErrMsg", "Payment of " + SessionNm + " " + TotBillAmt + " to be paid. Please pay this amount and do the checkout");
                                        htParms.Add("StatusMsg", "Failed");
                                        return htParms;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Same netting as the split branch, but over all unbilled charges of the
                        // stay regardless of split number.
                        strSqlQry = "SELECT DRCR_IND,SUM(AMT) as AMT FROM FC_ROOM_TRN WHERE COMPANY_ID='" + LocCompId + "' AND REG_NO=" + RegNo + " AND  BILL_NO IS NULL GROUP BY DRCR_IND";
                        DataTable tblbill = objCon.GetDatatable(strSqlQry);
                        if (tblbill.Rows.Count > 0)
                        {
                            decimal Dramt = 0;
                            decimal cramt = 0;
                            decimal TotBillAmt = 0;

                            int drcr = 0;
                            for (int j = 0; j < tblbill.Rows.Count; j++)
                            {
                                drcr = Convert.ToInt16(tblbill.Rows[j]["DRCR_IND"].ToString().Trim());
                                if (drcr == 1) Dramt += Convert.ToDecimal(tblbill.Rows[j]["AMT"].ToString().Trim());
                                else cramt += Convert.ToDecimal(tblbill.Rows[j]["AMT"].ToString().Trim());
                            }

                            // A zero balance here falls through to billing; a nonzero one returns
                            // at once with the signed amount in the message.
                            TotBillAmt = Dramt - cramt;
                            if (TotBillAmt < 0)
                            {
                                htParms.Add("ErrMsg", "Refund of " + SessionNm + " " + TotBillAmt + " to be made. Please Contact 'Front Office'");
                                htParms.Add("StatusMsg", "Failed");
                                return htParms;
                            }
                            if (TotBillAmt > 0)
                            {
                                htParms.Add("ErrMsg", "Payment of " + SessionNm + " " + TotBillAmt + " to be paid. Please pay this amount and do the checkout");
                                htParms.Add("StatusMsg", "Failed");
                                return htParms;
                            }

                        }
                    }
                }

                // After all checks pass, only guest-type ('G') split rows are billed here, each
                // through its own fnCreateBill call. Splits of other types keep their charges
                // unbilled and are caught by the pending-charge recount further down.
                strSqlQry = "SELECT * FROM FO_BS_CHK WHERE COMPANY_ID='" + LocCompId + "' AND REG_NO=" + RegNo + " AND G_TY='G'";
                DataTable tblBSChkG = new DataTable();
                tblBSChkG = objCon.GetDatatable(strSqlQry);

                decimal BillAmt = 0;
                // Reset because the loops above leave BS at the last split they visited; the
                // single-bill else branch relies on it being 1.
                BS = 1;
                if (tblBSChkG.Rows.Count > 0)
                {
                    for (int i = 0; i < tblBSChkG.Rows.Count; i++)
                    {
                        BS = Convert.ToInt16(tblBSChkG.Rows[i]["BS"].ToString().Trim());
                        int cnt = 0;
                        strSqlQry = "SELECT DRCR_IND,SUM(AMT) as AMT FROM FC_ROOM_TRN WHERE COMPANY_ID='" + LocCompId + "' AND REG_NO=" + RegNo + " AND SPLIT_BILL_SNO=" + BS + " AND BILL_NO IS NULL GROUP BY DRCR_IND";
                        DataTable tblBillAmt = objCon.GetDatatable(strSqlQry);
                        if (tblBillAmt.Rows.Count > 0)
                        {
                            decimal Dramt = 0;
                            decimal cramt = 0;
                            // BillAmt is reset only when the split has unbilled rows. When it has
                            // none, the count below is 0 and no bill is made, so a value left from
                            // an earlier split is never passed on.
                            BillAmt = 0;

                            int drcr = 0;
                            for (int j = 0; j < tblBillAmt.Rows.Count; j++)
                            {
                                drcr = Convert.ToInt16(tblBillAmt.Rows[j]["DRCR_IND"].ToString().Trim());
                                if (drcr == 1) Dramt += Convert.ToDecimal(tblBillAmt.Rows[j]["AMT"].ToString().Trim());
                                else cramt += Convert.ToDecimal(tblBillAmt.Rows[j]["AMT"].ToString().Trim());
                            }
                            // The sign of this net amount later sets DrCr_Ind in fnCreateBill:
                            // zero or more becomes a debit bill, below zero a credit bill of the
                            // absolute value.
                            BillAmt = Dramt - cramt; //For Saving Computed Bill Total
                        }

                        cnt = 0;
                        strSqlQry = "SELECT COUNT(*) FROM FC_ROOM_TRN WHERE COMPANY_ID='" + LocCompId.Trim() + "' AND REG_NO=" + RegNo + " AND SPLIT_BILL_SNO=" + BS + " AND BILL_NO IS NULL";
                        // Only splits that still have unbilled rows get a bill. fnCreateBill
                        // returns "" on success and any other text on failure. Bills already
                        // closed by earlier calls in their own DBConTrn are not undone when a
                        // later split fails.
                        cnt = Convert.ToInt32(objCon.Getstringvalue(strSqlQry));
                        if (cnt > 0)
                        {
                            OutputValue = fnCreateBill(LocCompId, RegNo, GmtTm, BS, BillAmt, GmtDt, strConnStr);
                            if (OutputValue != "")
                            {
                                htParms.Add("ErrMsg", "Error:- Contact System Administrator");
                                htParms.Add("StatusMsg", "Failed");
                                return htParms;
                            }
                        }
                    }
                }
                else
                {

                    // Single-bill path: BS is 1 and BillAmt is 0, so the bill is written as a
                    // debit of 0.
                    OutputValue = fnCreateBill(LocCompId, RegNo, GmtTm, BS, BillAmt, GmtDt, strConnStr);
                    if (OutputValue != "")
                    {
                        htParms.Add("ErrMsg", "Error:- Contact System Administrator");
                        htParms.Add("StatusMsg", "Failed");
                        return htParms;
                    }
                }


                // A new DBCon is used for the recount after the bills were written through
                // separate transactional connections. Any charge still without a bill number, for
                // example on a split that is not of type 'G', stops checkout here.
                objCon = new DBCon(strConnStr);
                strSqlQry = "SELECT COUNT(*) FROM FC_ROOM_TRN WHERE COMPANY_ID='" + LocCompId + "' AND REG_NO=" + RegNo + " AND BILL_NO IS NULL";
                int PendingChg = Convert.ToInt32(objCon.Getstringvalue(strSqlQry));
                if (PendingChg != 0)
                {
                    htParms.Add("ErrMsg", "Pending charges exist for the guest. Please contact Front Office");
                    htParms.Add("StatusMsg", "Failed");
                    return htParms;
                }


                bool Res;
                Res = false;

                // Fixed prompt values for the checkout call. No late checkout, sharer flag 0 and
                // sharer guest id 0 mean the sharer-date block in fnCreateAdjAndCheckOut never
                // runs from here, and mode "S" (not "R") lets the full checkout steps run.
                long Split_First_Bill_No_for_Prompt = 0;
                string strLateChkOut = "";
                string Ret_Orig_BillNo_Prompt = Ret_Orig_BillNo.ToString();
                int Sharer_Ind_Prompt = 0;
                long ShGstId_Prompt = 0;
                string modeCat = "S";
                
                // Nonzero only when the last fnCreateBill call kept its bill number, that is, when
                // its final write returned "1".
                if (Ret_Orig_BillNo > 0)
                {
                    // Reads the first MST_INST_CONT row. With no row, Rows[0] throws and the
                    // caller gets the generic failure. J1_Ind is passed on as j1_Ind and C1_Ind as
                    // the m_CompId argument; together they decide which company's guest master
                    // records fnRoomCheckOut reads and updates.
                    strSqlQry = "SELECT ISNULL(C1_IND,0) AS C1_IND, ISNULL(J1_IND,0) AS J1_IND FROM MST_INST_CONT";
                    DataTable tblC1Ind_J1Ind_Table = new DataTable();
                    tblC1Ind_J1Ind_Table = objCon.GetDatatable(strSqlQry);
                    int C1_Ind = Convert.ToInt16(tblC1Ind_J1Ind_Table.Rows[0]["C1_IND"].ToString().Trim());
                    int J1_Ind = Convert.ToInt16(tblC1Ind_J1Ind_Table.Rows[0]["J1_IND"].ToString().Trim());

                    // ISNULL turns a missing split link into 0. A nonzero value makes
                    // fnCreateAdjAndCheckOut set Split_Bill_Setl_Ind on every still-unflagged bill
                    // dated GmtTm that shares that first bill number.
                    strSqlQry = "SELECT ISNULL(SPLIT_FIRST_BILL_NO,0) AS SPLIT_FIRST_BILL_NO FROM FC_BILL WHERE COMPANY_ID='" + LocCompId + "' AND REG_NO='" + RegNo + "' ORDER BY BILL_NO";
                    Split_First_Bill_No_for_Prompt = Convert.ToInt64(objCon.Getstringvalue(strSqlQry));

                    bool IsBillCloseCallFromSetl = false;
                    
                    // Arguments map by position: GmtTm becomes AccDt, J1 becomes j1_Ind, C1
                    // becomes m_CompId, GmtDtTm becomes the offset glbalTm, and LocCompId becomes
                    // compId. GmtMin is passed by reference as ErrMsg, so a message such as "Room
                    // already checkedout" set during checkout is returned to the caller on
                    // failure.
                    Res = fnCreateAdjAndCheckOut(ref IsBillCloseCallFromSetl, Split_First_Bill_No_for_Prompt, GmtTm, strLateChkOut, RegNo, Ret_Orig_BillNo_Prompt, Sharer_Ind_Prompt, ShGstId_Prompt, modeCat, ref GmtMin, J1_Ind.ToString(), C1_Ind.ToString(), GmtDtTm, strConnStr, LocCompId);
                    if (!Res)
                    {
                        htParms.Add("ErrMsg", GmtMin);
                        htParms.Add("StatusMsg", "Failed");
                        return htParms;
                    }

                    // Reached only after the checkout transaction reported success. OutputValue
                    // still holds the last fnCreateBill result here.
                    if (OutputValue == "")
                    {
                        htParms.Add("ErrMsg", "Bill&Settle Successfully created");
                        htParms.Add("StatusMsg", "Success");
                    }
                    else
                    {
                        htParms.Add("ErrMsg", "Error:- Contact System Administrator");
                        htParms.Add("StatusMsg", "Failed");
                    }
                }
                else
                {
                    // Reached when no bill number survived billing, so no checkout is attempted.
                    htParms.Add("ErrMsg ", "Error 4:- Contact System Administrator");
                    htParms.Add("StatusMsg", "Failed");
                }

            }
            catch (Exception ex)
            {
                // The full exception text, stack included, goes to the log file, while the caller
                // sees only a generic message. Bills already closed by fnCreateBill stay in place.
                LogFileError(ex.ToString());
                htParms.Add("ErrMsg", "Error:- Contact System Administrator");
                htParms.Add("StatusMsg", "Failed");
            }
            return htParms;
        }

        /// <summary>
        /// Loads every company id and compares trimmed values without regard to case, so "abc "
        /// matches a stored "ABC". Only a value matching an existing id gets past; anything else
        /// throws ArgumentException naming LocCompId.
        /// </summary>
        private void fnCheckCompanyId(DBCon objCon, string CompId)
        {
            DataTable tblComp = objCon.GetDatatable("SELECT COMPANY_ID FROM MST_COMPANY");
            foreach (DataRow dr in tblComp.Rows)
            {
                if (string.Equals(dr["COMPANY_ID"].ToString().Trim(), CompId.Trim(), StringComparison.OrdinalIgnoreCase))
                    return;
            }
            throw new ArgumentException("Company not found", "LocCompId");
        }

        /// <summary>
        /// Creates one bill for one split of a stay inside its own DBConTrn. It reads company
        /// flags, either reuses a bill already present for the day or draws new numbers, stamps the
        /// split's unbilled charges with the bill number, inserts FC_BILL with amounts, names and
        /// addresses, optionally rebuilds tax lines, and writes a zero-amount settlement before
        /// setting the bill to status 5. Returns "" on success, otherwise "Error" or a message.
        /// AccDt is the account date text and CurDtTm the full current date-time text.
        /// </summary>
        private string fnCreateBill(string compId, string RegNO, string AccDt, int SplitBillNo,
                            decimal NetAmt, string CurDtTm, string ConStr)
        {
            string retValue = "";
            string strSqlQry = "";
            string strCmd = "";
            string strUpdate = "";
            string success = "";


            bool hasChkOutCall = false;
            long billNo = 0;
            long fo_bill_no = 0;
            long vocno = 0;
            double bill_amt = 0;
            // Used as the creating and updating user on every row written here, and as the user id
            // looked up in mst_user.
            string m_RndSettleType = "ADM";

            DBConTrn objTrn = new DBConTrn();
            objTrn = new DBConTrn(ConStr);
            // The connection opened here is closed on every exit path below: with true only when
            // the final write returned "1", and with false on the error paths and in the catch.
            objTrn.OpenConnection();



            string strRNo = "";
            string Narration = "";
            string Gst_No = "";
            string strGuestTitle = "";
            int BaseCurrencyIn = 0;
            int m_LocAddr = 0;
            int round_ind = 0;
            int tdsId = 0;
            int instPerc = 0;
            int m12_ind = 0;
            int D12_ind = 0;
            int bb_ind = 0;
            int K3_ind = 0;
            int M3_ind = 0;
            int NN_ind = 0;
            int I16_Ind = 0, J16_ind = 0, HH_Ind = 0;
            string m_DataBaseFO = "";

            string m_Orgnl_Bill_No_Prompt = "";

            string m_AutoPullSrc = "WS"; //AutoPulling from this Co.
            string strGuestTitleId = "";
            string strGuestInformName = "";
            string m_isnull = "ISNULL";
            string m_BaseCurrencyFC = "";
            short tax_ind = 0;

            try
            {

                // A missing company row leaves every flag at its default. U1_Ind goes into
                // m_LocAddr, which raises the guest-name limit from 40 to 60 characters. m_tax
                // equal to 1 sets tax_ind, which later asks fnRetGstno for a number for the
                // settlement row.
                strSqlQry = "Select ISNULL(Base_Currency_Id,'') AS Base_Currency_Id,ISNULL(Val_Decim_Limit,0) As Val_Decim_Limit, ISNULL(D_IND,0) AS D_IND,  ISNULL(U1_Ind,0) AS U1_Ind,ISNULL(In_Gst_Ind,0) AS In_Gst_Ind,Isnull(m_tax,0) AS m_tax from MST_COMPANY Where Company_Id = '" + compId + "'";
                DataTable tblBase_Cur = objTrn.GetDataTable(strSqlQry);
                if (tblBase_Cur != null && tblBase_Cur.Rows.Count > 0)
                {
                    m_BaseCurrencyFC = tblBase_Cur.Rows[0]["Base_Currency_Id"].ToString().Trim();
                    BaseCurrencyIn = Convert.ToInt32(tblBase_Cur.Rows[0]["Val_Decim_Limit"].ToString().Trim());
                    m_LocAddr = Convert.ToInt32(tblBase_Cur.Rows[0]["U1_Ind"].ToString().Trim());
                    int In_GST_IND = Convert.ToInt32(tblBase_Cur.Rows[0]["In_Gst_Ind"].ToString().Trim());
                    if (Convert.ToInt32(tblBase_Cur.Rows[0]["m_tax"].ToString().Trim()) == 1) tax_ind = 1;
                }

                // Missing FO_CONTROL rows leave these values at 0.
                strSqlQry = "SELECT ISNULL(BILL_ROUND_IND,0) AS BILL_ROUND_IND,ISNULL(EXT_CHRG_EDIT_IND,0) AS EXT_CHRG_EDIT_IND, ISNULL(F_IND,0) AS F_IND,ISNULL(M12_IND,0) AS M12_IND,ISNULL(D12_IND,0) AS D12_Ind,ISNULL(A8_ID,'') AS A8_ID FROM FO_CONTROL WHERE COMPANY_ID = '" + compId.Trim() + "'";
                DataTable tblRoundOffCtrl = objTrn.GetDataTable(strSqlQry);
                if (tblRoundOffCtrl != null && tblRoundOffCtrl.Rows.Count > 0)
                {
                    round_ind = Convert.ToInt32(tblRoundOffCtrl.Rows[0]["BILL_ROUND_IND"].ToString().Trim());
                    tdsId = Convert.ToInt32(tblRoundOffCtrl.Rows[0]["EXT_CHRG_EDIT_IND"].ToString().Trim());
                    instPerc = Convert.ToInt32(tblRoundOffCtrl.Rows[0]["F_IND"].ToString().Trim());
                    m12_ind = Convert.ToInt32(tblRoundOffCtrl.Rows[0]["M12_IND"].ToString().Trim());
                    D12_ind = Convert.ToInt32(tblRoundOffCtrl.Rows[0]["D12_Ind"].ToString().Trim());
                }
                strSqlQry = "SELECT ISNULL(C1_IND,0) AS C1_IND, ISNULL(J1_IND,0) AS J1_IND FROM MST_INST_CONT";
                DataTable tblC1_J1Ind = new DataTable();
                tblC1_J1Ind = objTrn.GetDataTable(strSqlQry);
                // Rows[0] throws if MST_INST_CONT is empty; the catch then returns "Error" and the
                // connection is closed with false.
                int C1_Ind = Convert.ToInt16(tblC1_J1Ind.Rows[0]["C1_IND"].ToString().Trim());
                int J1_Ind = Convert.ToInt16(tblC1_J1Ind.Rows[0]["J1_IND"].ToString().Trim());

                // When C1 and J1 are both 1, guest master addresses are read from company "WS"
                // instead of the billing company.
                if (C1_Ind == 1 && J1_Ind == 1) m_DataBaseFO = m_AutoPullSrc;
                else m_DataBaseFO = compId;

                // These FO_CONT flags steer the rest of the method: M3 reuses a status-9 bill, K3
                // gives splits above 1 their own front-office counter, NN selects the
                // split-address block, I16 and J16 together rebuild tax lines, and BB or NN sets
                // Bill_Cat. A missing row leaves them all at 0.
                strSqlQry = "SELECT ISNULL(BB_IND,0) AS BB_IND,ISNULL(NN_IND,0) AS NN_IND,ISNULL(K3_IND,0) AS K3_IND, ISNULL(M3_IND,0) AS M3_IND, ISNULL(I16_IND,0) AS I16_IND, ISNULL(J16_IND,0) AS J16_IND, ISNULL(C16_ID,'') AS C16_ID,ISNULL(HH_IND,0) AS HH_IND FROM FO_CONT WHERE COMPANY_ID = '" + compId.Trim() + "'";
                DataTable tblBBIndM3_K3_NNInd = objTrn.GetDataTable(strSqlQry);
                if (tblBBIndM3_K3_NNInd != null && tblBBIndM3_K3_NNInd.Rows.Count > 0)
                {
                    bb_ind = Convert.ToInt32(tblBBIndM3_K3_NNInd.Rows[0]["BB_IND"].ToString().Trim());
                    M3_ind = Convert.ToInt32(tblBBIndM3_K3_NNInd.Rows[0]["M3_IND"].ToString().Trim());
                    K3_ind = Convert.ToInt32(tblBBIndM3_K3_NNInd.Rows[0]["K3_IND"].ToString().Trim());
                    NN_ind = Convert.ToInt32(tblBBIndM3_K3_NNInd.Rows[0]["NN_IND"].ToString().Trim());
                    I16_Ind = Convert.ToInt32(tblBBIndM3_K3_NNInd.Rows[0]["I16_Ind"].ToString().Trim());
                    J16_ind = Convert.ToInt32(tblBBIndM3_K3_NNInd.Rows[0]["J16_Ind"].ToString().Trim());
                    HH_Ind = Convert.ToInt32(tblBBIndM3_K3_NNInd.Rows[0]["HH_IND"].ToString().Trim());
                }

                // Supplies Bill_Main_Room_No and the guest name stored as Gs_Nm; with no row both
                // stay empty and Gs_Nm is left out.
                strSqlQry = "SELECT ROOM_NO,GUEST1_NM,* FROM FO_CHECKIN WHERE COMPANY_ID='" + compId + "' AND REG_NO=" + RegNO;
                DataTable dtR = new DataTable();
                dtR = objTrn.GetDataTable(strSqlQry);
                if (dtR.Rows.Count > 0)
                {
                    strRNo = dtR.Rows[0]["ROOM_NO"].ToString().Trim();
                    strGuestTitle = dtR.Rows[0]["GUEST1_NM"].ToString().Trim();
                }



                // With M3 set, a bill already written for this stay on this account date with
                // status 9 is reused instead of numbered anew. Split 1 matches a bill with BB_Ind
                // null, and any other split matches one with BB_Ind not null.
                if (M3_ind == 1)
                {
                    strSqlQry = "Select Bill_No, Fo_Bill_No, Bill_Amt From  FC_BILL Where Company_Id = '" + compId.Trim()
                                 + "' and  Bill_Dt = '" + AccDt + "' and Bill_Status_Ind = 9 and Reg_No = " + RegNO;
                    if (SplitBillNo == 1) strSqlQry += " and BB_Ind is null";
                    else strSqlQry += " and BB_Ind is not null";

                    DataTable dtb = objTrn.GetDataTable(strSqlQry);
                    if (dtb != null && dtb.Rows.Count > 0)
                    {
                        // Marks that both numbers came from the existing bill, so the counter
                        // block below is skipped.
                        hasChkOutCall = true;

                        if (dtb.Rows[0]["Bill_No"].ToString().Trim() != "")
                            billNo = Convert.ToInt64(dtb.Rows[0]["Bill_No"].ToString().Trim());
                        else
                            billNo = 0;

                        if (dtb.Rows[0]["Fo_Bill_No"].ToString().Trim() != "")
                            fo_bill_no = Convert.ToInt64(dtb.Rows[0]["Fo_Bill_No"].ToString().Trim());
                        else
                            fo_bill_no = 0;

                        if (dtb.Rows[0]["Bill_Amt"].ToString().Trim() != "")
                            bill_amt = Convert.ToDouble(dtb.Rows[0]["Bill_Amt"].ToString().Trim());
                        else
                            bill_amt = 0;

                        // The old FC_BILL row is deleted so the insert further down can write a
                        // fresh row under the same Bill_No.
                        strSqlQry = "Delete From FC_BILL Where Company_Id = '" + compId.Trim() + "' and Bill_No =" + billNo;
                        retValue = objTrn.ExecuteQry(strSqlQry);


                        vocno = 0;
                        // vocno becomes the highest B_S recorded in AAFO0M0067 for this bill, or 0
                        // when there is none. That pair (B_N, B_S) identifies the AAFO0M0066 row
                        // that is replaced next.
                        strSqlQry = "Select Max(B_S) AS BS from AAFO0M0067 Where Company_Id = '" +
                                compId.Trim() + "' and B_N =" + billNo;
                        DataTable dtB_S = objTrn.GetDataTable(strSqlQry);
                        if (dtB_S != null && dtB_S.Rows.Count > 0)
                        {
                            if (dtB_S.Rows[0]["BS"].ToString().Trim() != "")
                                vocno = Convert.ToInt32(dtB_S.Rows[0]["BS"].ToString().Trim());
                            else
                                vocno = 0;
                        }

                        strSqlQry = "Delete from AAFO0M0066 Where Company_Id = '" + compId.Trim() +
                                    "' and B_N = " + billNo + " and B_S = " + vocno;
                        // The AAFO0M0066 row is deleted and written again with the old bill amount
                        // as O_A and the new net amount as N_A.
                        retValue = objTrn.ExecuteQry(strSqlQry);

                        Hashtable paramInsert = new Hashtable();

                        paramInsert.Add("COMPANY_ID", compId.Trim());
                        paramInsert.Add("B_N", billNo);
                        paramInsert.Add("B_S", vocno);
                        paramInsert.Add("T_DT", AccDt);
                        paramInsert.Add("O_A", bill_amt);

                        // N_A is the absolute value of NetAmt; for example, a net amount of -250
                        // is stored as 250.
                        if (NetAmt < 0)
                            paramInsert.Add("N_A", (NetAmt * -1));
                        else if (NetAmt >= 0)
                            paramInsert.Add("N_A", NetAmt);

                        paramInsert.Add("C_BY", m_RndSettleType);
                        paramInsert.Add("C_Dt", CurDtTm);

                        strCmd = Util.Insert_Data("AAFO0M0066", paramInsert);
                        retValue = objTrn.ExecuteQry(strCmd);
                    }
                }


                // New-number path. FC_TRN_SNO row type 'B' supplies the prefix (Prf, kept in
                // Narration), the front-office bill counter and the internal counter Trn_SNo. Each
                // counter is read, increased by one (an empty value gives 1), and written back in
                // one UPDATE inside the same transaction. With no 'B' row, both numbers stay 0.
                if (hasChkOutCall == false)
                {
                    strSqlQry = "Select * from FC_TRN_SNO where Company_Id = '" + compId.Trim() + "' and Upper(Trn_Ty_Id) = 'B'";
                    DataTable dtTrnState = objTrn.GetDataTable(strSqlQry);
                    if (dtTrnState != null && dtTrnState.Rows.Count > 0)
                    {
                        strUpdate = "";

                        Narration = dtTrnState.Rows[0]["Prf"].ToString().Trim();

                        // Splits above 1 draw from D_NN when K3 is 1; all other bills draw from
                        // Trn_Bill_No. Example: Trn_Bill_No 41 and Trn_SNo 980 give fo_bill_no 42
                        // and billNo 981, and GS_NO becomes Prf followed by "42".
                        if (SplitBillNo > 1 && K3_ind == 1)
                        {
                            if (dtTrnState.Rows[0]["D_NN"].ToString().Trim() != "")
                                fo_bill_no = Convert.ToInt64(dtTrnState.Rows[0]["D_NN"].ToString().Trim()) + 1;
                            else
                                fo_bill_no = 1;
                            strUpdate = "update FC_TRN_SNO set D_NN = " + fo_bill_no + ",";
                        }
                        else
                        {
                            if (dtTrnState.Rows[0]["Trn_Bill_No"].ToString().Trim() != "")
                                fo_bill_no = Convert.ToInt64(dtTrnState.Rows[0]["Trn_Bill_No"].ToString().Trim()) + 1;
                            else
                                fo_bill_no = 1;
                            strUpdate = "update FC_TRN_SNO set Trn_Bill_No =" + fo_bill_no + ",";
                        }

                        if (dtTrnState.Rows[0]["Trn_SNo"].ToString().Trim() != "")
                            billNo = Convert.ToInt64(dtTrnState.Rows[0]["Trn_SNo"].ToString().Trim()) + 1;
                        else
                            billNo = 1;
                        strUpdate = strUpdate + " Trn_SNo =" + billNo + " where company_id = '" + compId.Trim() + "' and Upper(Trn_Ty_Id) = 'B'";
                        retValue = objTrn.ExecuteQry(strUpdate);
                    }
                }

                long pPrimBillNo = 0;
                long ExcepSplitBillNo = 0;
                // A split above 1 records its own bill number as Split_First_Bill_No; split 1
                // leaves that column out.
                if (SplitBillNo > 1) ExcepSplitBillNo = billNo;
                else ExcepSplitBillNo = 0;


                // Must run before the UPDATE below, because it totals only rows whose Bill_No is
                // still null; afterwards this split's rows would no longer match.
                Hashtable TotChargeAmt = fnGetChargeAmounts(compId.Trim(), RegNO, SplitBillNo.ToString(), objTrn);
                
                // Stamps every unbilled charge of this split with the new bill number. From here
                // on these rows count as billed in the pending checks and in the tax query below.
                strUpdate = "Update Fc_Room_Trn  Set Bill_No = " + billNo + " where Company_Id = '" + compId.Trim() +
                            "' and Reg_No in (" + RegNO + ") and (Bill_No  Is Null) and  Split_Bill_SNo = " + SplitBillNo;
                
                retValue = objTrn.ExecuteQry(strUpdate);

                DateTime dt = Convert.ToDateTime(CurDtTm);

                // Bill_Tm is the 24-hour time of CurDtTm; for example, 2:35 PM becomes "14:35".
                string m_BillTmFromSetl = dt.ToString("HH:mm");
                Hashtable param = new Hashtable();

                param.Add("Bill_Tm", m_BillTmFromSetl);
                param.Add("Company_Id", compId.Trim());
                param.Add("Bill_No", billNo);
                param.Add("Bill_Dt", AccDt);
                param.Add("Reg_No", RegNO);
                param.Add("Fo_Bill_No", fo_bill_no);
                param.Add("GS_NO", (Narration + fo_bill_no));
                param.Add("Bill_Main_Room_No", strRNo);

                // The sign of the net amount picks the side. Zero or more is stored as DrCr_Ind 1
                // with the amount as given; a negative amount is stored as DrCr_Ind 2 with its
                // absolute value, so -80 becomes 80.
                if (NetAmt >= 0)
                {
                    param.Add("DrCr_Ind", 1);
                    param.Add("Bill_Amt", NetAmt);
                }
                else
                {
                    param.Add("DrCr_Ind", 2);
                    param.Add("Bill_Amt", ((NetAmt) * -1));
                }

                string strChrg_Amt = "";
                string strIn_Amt = "";
                string strTariff = "";
                string strOt_Sales = "";
                string strDiscount = "";
                string strTaxes = "";

                // fnGetChargeAmounts returns an empty table when the split had no unbilled rows.
                // The breakdown columns, Audit_Ind and Bill_Status_Ind are then not added to the
                // insert.
                if (TotChargeAmt != null)
                {
                    if (TotChargeAmt.Count > 0)
                    {
                        strChrg_Amt = TotChargeAmt["TotChargeAmt"].ToString();
                        strIn_Amt = TotChargeAmt["C_Fo_Amt"].ToString();
                        strTariff = TotChargeAmt["C_R_Tot"].ToString();
                        strOt_Sales = TotChargeAmt["C_O_Tot"].ToString();
                        strDiscount = TotChargeAmt["C_D_Tot"].ToString();
                        strTaxes = TotChargeAmt["C_T_Tot"].ToString();

                        param.Add("Chrg_Amt", strChrg_Amt);
                        param.Add("IN_AMT", strIn_Amt);
                        param.Add("Tariff", strTariff);
                        param.Add("Oth_Sales", strOt_Sales);
                        param.Add("Discount", strDiscount);
                        param.Add("Taxes", strTaxes);
                        param.Add("Audit_Ind", 0);
                        // The bill starts at status 1; after the settlement row is written it is
                        // set to 5.
                        param.Add("Bill_Status_Ind", 1);
                    }
                }

                if (ExcepSplitBillNo != 0) param.Add("Split_First_Bill_No", ExcepSplitBillNo);
                if (SplitBillNo > 1) param.Add("BB_IND", SplitBillNo);



                // The name limit is 60 characters when U1_Ind was 1 and 40 otherwise; for example,
                // a 45-character name is kept whole under the 60 limit but cut to 40 under the
                // other.
                if (strGuestTitle != "")
                {
                    if (m_LocAddr == 1)
                    {
                        if (strGuestTitle.Length < 60) param.Add("Gs_Nm", strGuestTitle);
                        else param.Add("Gs_Nm", strGuestTitle.Substring(0, 60));
                    }
                    else
                    {
                        if (strGuestTitle.Length < 40) param.Add("Gs_Nm", strGuestTitle);
                        else param.Add("Gs_Nm", strGuestTitle.Substring(0, 40));
                    }
                }

                // With NN 1 or 2, the bill-to details come from the split's own FO_BS_CHK row. Its
                // address is used only when G_Add1 is filled, and G_Ty is mapped to CC_IND: C=1,
                // G=2, O=3, T=4 (with L_ID as T_ID) and S=5 (with P_ID as T_ID).
                if ((NN_ind == 1 || NN_ind == 2) && SplitBillNo > 0)
                {
                    strSqlQry = "Select G_Add1, G_Add2, G_Add3, G_Ty, L_Id, P_Id, K_Nm  From Fo_BS_Chk  Where Company_Id = '" + compId.Trim() + "' And Reg_No = " + RegNO + " And BS = " + SplitBillNo;
                    DataTable tblB = objTrn.GetDataTable(strSqlQry);
                    if (tblB != null && tblB.Rows.Count > 0)
                    {
                        if (tblB.Rows[0]["G_Add1"].ToString().Trim() != "")
                        {
                            param.Add("AD_1", tblB.Rows[0]["G_Add1"].ToString().Trim());
                            param.Add("AD_2", tblB.Rows[0]["G_Add2"].ToString().Trim());
                            param.Add("AD_3", tblB.Rows[0]["G_Add3"].ToString().Trim());
                            param.Add("AD_4", tblB.Rows[0]["K_Nm"].ToString().Trim());
                        }
                        if (tblB.Rows[0]["G_Ty"].ToString().Trim() == "C")
                            param.Add("CC_IND", 1);
                        else if (tblB.Rows[0]["G_Ty"].ToString().Trim() == "G")
                            param.Add("CC_IND", 2);
                        else if (tblB.Rows[0]["G_Ty"].ToString().Trim() == "O")
                            param.Add("CC_IND", 3);
                        else if (tblB.Rows[0]["G_Ty"].ToString().Trim() == "T")
                        {
                            param.Add("CC_IND", 4);
                            param.Add("T_ID", tblB.Rows[0]["L_ID"].ToString().Trim());
                        }
                        else if (tblB.Rows[0]["G_Ty"].ToString().Trim() == "S")
                        {
                            param.Add("CC_IND", 5);
                            param.Add("T_ID", tblB.Rows[0]["P_ID"].ToString().Trim());
                        }
                    }

                    // Stay header joined with the title text from FO_GUEST_INFORM. It feeds the
                    // fallback address, the party fields and G6_NM.
                    strSqlQry = "Select Add1, Add2, Add3, Place,Guest1_Title_Id,B.Guest_Inform_Nm As TITLE, Guest1_Nm,Party_Id, Party_Nm,Pin_Cd,Country_Id,Bill_Addr_Ind,Guest_Id From Fo_Checkin A left outer join FO_GUEST_INFORM B on A.Company_id = B.Company_id and B.Guest_Inform_Ty_Id = 'T' and A.Guest1_Title_Id = B.Guest_Inform_Id Where A.Company_Id = '" + compId.Trim() + "' And A.Reg_No =  " + RegNO;
                    DataTable tblC = objTrn.GetDataTable(strSqlQry);
                    if (tblC != null && tblC.Rows.Count > 0)
                    {
                        // When the split row gave no address, Bill_Addr_Ind "2" takes the guest
                        // master's O_A fields under company m_DataBaseFO, falling back to the
                        // stay's own address if that guest row is missing. Any other Bill_Addr_Ind
                        // leaves the address columns out.
                        if (!param.Contains("AD_1"))
                        {
                            if (tblC.Rows[0]["Bill_Addr_Ind"].ToString().Trim() == "2")
                            {
                                strSqlQry = "Select O_A1, O_A2, O_A3, O_A5, O_A6, O_A7 From Fo_Guest Where Guest_Id =" + tblC.Rows[0]["Guest_Id"].ToString().Trim() + " and Company_Id = '" + m_DataBaseFO + "'";
                                DataTable tbl48 = objTrn.GetDataTable(strSqlQry);
                                if (tbl48 != null && tbl48.Rows.Count > 0)
                                {
                                    param.Add("AD_1", tbl48.Rows[0]["O_A1"].ToString().Trim());
                                    param.Add("AD_2", tbl48.Rows[0]["O_A2"].ToString().Trim());
                                    // The third address line and the next field are joined with
                                    // one space and cut to 40 characters, so "Line3" and "City"
                                    // become "Line3 City".
                                    if ((tbl48.Rows[0]["O_A3"].ToString().Trim() + " " + tbl48.Rows[0]["O_A5"].ToString().Trim()).Length < 40)
                                        param.Add("AD_3", (tbl48.Rows[0]["O_A3"].ToString().Trim() + " " + tbl48.Rows[0]["O_A5"].ToString().Trim()));
                                    else
                                        param.Add("AD_3", (tbl48.Rows[0]["O_A3"].ToString().Trim() + " " + tbl48.Rows[0]["O_A5"].ToString().Trim()).Substring(0, 40));

                                    param.Add("AD_Z", tbl48.Rows[0]["O_A6"].ToString().Trim());
                                    param.Add("AD_C", tbl48.Rows[0]["O_A7"].ToString().Trim());
                                }
                                else
                                {
                                    param.Add("AD_1", tblC.Rows[0]["Add1"].ToString().Trim());
                                    param.Add("AD_2", tblC.Rows[0]["Add2"].ToString().Trim());
                                    if ((tblC.Rows[0]["Add3"].ToString().Trim() + " " + tblC.Rows[0]["Place"].ToString().Trim()).Length < 40)
                                        param.Add("AD_3", (tblC.Rows[0]["Add3"].ToString().Trim() + " " + tblC.Rows[0]["Place"].ToString().Trim()));
                                    else
                                        param.Add("AD_3", (tblC.Rows[0]["Add3"].ToString().Trim() + " " + tblC.Rows[0]["Place"].ToString().Trim()).Substring(0, 40));

                                    param.Add("AD_Z", tblC.Rows[0]["Pin_Cd"].ToString().Trim());
                                    param.Add("AD_C", tblC.Rows[0]["Country_Id"].ToString().Trim());
                                }
                            }
                        }
                        else if (param[key: "AD_1"].ToString().Trim() == "")
                        {
                            if (tblC.Rows[0]["Bill_Addr_Ind"].ToString().Trim() == "2")
                            {
                                strSqlQry = "Select O_A1, O_A2, O_A3, O_A5, O_A6, O_A7 From Fo_Guest Where Guest_Id =" + tblC.Rows[0]["Guest_Id"].ToString().Trim() + " and Company_Id = '" + m_DataBaseFO + "'";
                                DataTable tbl48 = objTrn.GetDataTable(strSqlQry);
                                if (tbl48 != null && tbl48.Rows.Count > 0)
                                {
                                    param.Add("AD_1", tbl48.Rows[0]["O_A1"].ToString().Trim());
                                    param.Add("AD_2", tbl48.Rows[0]["O_A2"].ToString().Trim());
                                    if ((tbl48.Rows[0]["O_A3"].ToString().Trim() + " " + tbl48.Rows[0]["O_A5"].ToString().Trim()).Length < 40)
                                        param.Add("AD_3", (tbl48.Rows[0]["O_A3"].ToString().Trim() + " " + tbl48.Rows[0]["O_A5"].ToString().Trim()));
                                    else
                                        param.Add("AD_3", (tbl48.Rows[0]["O_A3"].ToString().Trim() + " " + tbl48.Rows[0]["O_A5"].ToString().Trim()).Substring(0, 40));

                                    param.Add("AD_Z", tbl48.Rows[0]["O_A6"].ToString().Trim());
                                    param.Add("AD_C", tbl48.Rows[0]["O_A7"].ToString().Trim());
                                }
                                else
                                {
                                    param.Add("AD_1", tblC.Rows[0]["Add1"].ToString().Trim());
                                    param.Add("AD_2", tblC.Rows[0]["Add2"].ToString().Trim());
                                    if ((tblC.Rows[0]["Add3"].ToString().Trim() + " " + tblC.Rows[0]["Place"].ToString().Trim()).Length < 40)
                                        param.Add("AD_3", (tblC.Rows[0]["Add3"].ToString().Trim() + " " + tblC.Rows[0]["Place"].ToString().Trim()));
                                    else
                                        param.Add("AD_3", (tblC.Rows[0]["Add3"].ToString().Trim() + " " + tblC.Rows[0]["Place"].ToString().Trim()).Substring(0, 40));

                                    param.Add("AD_Z", tblC.Rows[0]["Pin_Cd"].ToString().Trim());
                                    param.Add("AD_C", tblC.Rows[0]["Country_Id"].ToString().Trim());
                                }
                            }
                        }

                        // When the stay has a party, C_ID is that party id and C_NM is its
                        // MST_PARTY BN_NM, or the stay's Party_Nm when BN_NM is empty or null.
                        if (tblC.Rows[0]["Party_Id"].ToString().Trim() != "")
                        {
                            strSqlQry = "SELECT BN_NM FROM MST_PARTY WHERE COMPANY_ID = '" + compId.Trim() + "' AND PARTY_ID = '" + tblC.Rows[0]["Party_Id"].ToString().Trim() + "'";
                            String BnNm = objTrn.GetStringVal(strSqlQry);

                            param.Add("C_ID", tblC.Rows[0]["Party_Id"].ToString().Trim());

                            if (BnNm != "" && BnNm != null)
                                param.Add("C_NM", BnNm);
                            else
                                param.Add("C_NM", tblC.Rows[0]["Party_Nm"].ToString().Trim());
                        }

                        // G6_NM is written only for bill types 1, 4 and 5. It joins title and
                        // guest name without a space and cuts the result to 40 characters.
                        if (param.Contains("CC_IND"))
                        {
                            if (param[key: "CC_IND"].ToString().Trim() == "1" || param[key: "CC_IND"].ToString().Trim() == "4" || param[key: "CC_IND"].ToString().Trim() == "5")
                            {
                                if ((tblC.Rows[0]["TITLE"].ToString().Trim() + tblC.Rows[0]["Guest1_Nm"].ToString().Trim()).Length < 40)
                                    param.Add("G6_NM", (tblC.Rows[0]["TITLE"].ToString().Trim() + tblC.Rows[0]["Guest1_Nm"].ToString().Trim()));
                                else
                                    param.Add("G6_NM", (tblC.Rows[0]["TITLE"].ToString().Trim() + tblC.Rows[0]["Guest1_Nm"].ToString().Trim()).Substring(0, 40));
                            }
                        }
                    }
                }
                else
                {
                    // Without the NN split block, guests 2 to 4 of the stay (Guest_Sno above 1, in
                    // query order) fill G2_Nm, G3_Nm and G4_Nm. Further guests are read but not
                    // stored.
                    strSqlQry = "Select B.Guest_Inform_Nm As TITLE, A.Guest_Title_Id, A.Guest_Nm From Fo_Checkin_Det A left outer join FO_GUEST_INFORM B on A.Company_id = B.Company_id and B.Guest_Inform_Ty_Id = 'T' and A.Guest_Title_Id = B.Guest_Inform_Id Where A.Company_Id = '" + compId.Trim() + "' And A.Reg_No = " + RegNO + " And A.Guest_Sno > 1";
                    DataTable tblD = objTrn.GetDataTable(strSqlQry);
                    if (tblD != null && tblD.Rows.Count > 0)
                    {
                        int sno = 1;
                        for (int i = 0; i < tblD.Rows.Count; i++)
                        {
                            strGuestTitle = tblD.Rows[i]["Guest_Nm"].ToString().Trim();
                            strGuestTitleId = tblD.Rows[i]["Guest_Title_Id"].ToString().Trim();

                            strGuestInformName = tblD.Rows[i]["TITLE"].ToString().Trim();
                            if (sno == 1)
                            {
                                if ((strGuestInformName + strGuestTitle).Length < 40) param.Add("G2_Nm", (strGuestInformName + strGuestTitle));
                                else param.Add("G2_Nm", ((strGuestInformName + strGuestTitle).Substring(0, 40)));
                            }
                            else if (sno == 2)
                            {
                                if ((strGuestInformName + strGuestTitle).Length < 40) param.Add("G3_Nm", (strGuestInformName + strGuestTitle));
                                else param.Add("G3_Nm", ((strGuestInformName + strGuestTitle).Substring(0, 40)));
                            }
                            else if (sno == 3)
                            {
                                if ((strGuestInformName + strGuestTitle).Length < 40) param.Add("G4_Nm", (strGuestInformName + strGuestTitle));
                                else param.Add("G4_Nm", ((strGuestInformName + strGuestTitle).Substring(0, 40)));
                            }
                            sno++;
                        }
                    }

                    // Same address rule as above, but with no split row that could supply the
                    // address first.
                    strSqlQry = "Select Guest_Id, Add1, Add2, Add3, Place, Party_Id, Party_Nm,Pin_Cd,Country_Id,Bill_Addr_Ind  From Fo_Checkin  Where Company_Id = '" + compId.Trim() + "' And Reg_No = " + RegNO;
                    DataTable tblE = objTrn.GetDataTable(strSqlQry);
                    if (tblE != null && tblE.Rows.Count > 0)
                    {
                        if (tblE.Rows[0]["Bill_Addr_Ind"].ToString().Trim() == "2")
                        {
                            strSqlQry = "Select O_A1, O_A2, O_A3, O_A5, O_A6, O_A7 From Fo_Guest Where Guest_Id =" + tblE.Rows[0]["Guest_Id"].ToString().Trim() + "  and Company_Id = '" + m_DataBaseFO + "'";
                            DataTable tbl48 = objTrn.GetDataTable(strSqlQry);
                            if (tbl48 != null && tbl48.Rows.Count > 0)
                            {
                                param.Add("AD_1", tbl48.Rows[0]["O_A1"].ToString().Trim());
                                param.Add("AD_2", tbl48.Rows[0]["O_A2"].ToString().Trim());
                                if ((tbl48.Rows[0]["O_A3"].ToString().Trim() + " " + tbl48.Rows[0]["O_A5"].ToString().Trim()).Length < 40)
                                    param.Add("AD_3", (tbl48.Rows[0]["O_A3"].ToString().Trim() + " " + tbl48.Rows[0]["O_A5"].ToString().Trim()));
                                else
                                    param.Add("AD_3", (tbl48.Rows[0]["O_A3"].ToString().Trim() + " " + tbl48.Rows[0]["O_A5"].ToString().Trim()).Substring(0, 40));

                                param.Add("AD_Z", tbl48.Rows[0]["O_A6"].ToString().Trim());
                                param.Add("AD_C", tbl48.Rows[0]["O_A7"].ToString().Trim());
                            }
                            else
                            {
                                param.Add("AD_1", tblE.Rows[0]["Add1"].ToString().Trim());
                                param.Add("AD_2", tblE.Rows[0]["Add2"].ToString().Trim());
                                if ((tblE.Rows[0]["Add3"].ToString().Trim() + " " + tblE.Rows[0]["Place"].ToString().Trim()).Length < 40)
                                    param.Add("AD_3", (tblE.Rows[0]["Add3"].ToString().Trim() + " " + tblE.Rows[0]["Place"].ToString().Trim()));
                                else
                                    param.Add("AD_3", (tblE.Rows[0]["Add3"].ToString().Trim() + " " + tblE.Rows[0]["Place"].ToString().Trim()).Substring(0, 40));

                                param.Add("AD_Z", tblE.Rows[0]["Pin_Cd"].ToString().Trim());
                                param.Add("AD_C", tblE.Rows[0]["Country_Id"].ToString().Trim());
                            }
                        }


                        // Party fields follow the same rule as in the split block: BN_NM is
                        // preferred over the stay's Party_Nm.
                        if (tblE.Rows[0]["Party_Id"].ToString().Trim() != "")
                        {
                            strSqlQry = "SELECT BN_NM FROM MST_PARTY WHERE COMPANY_ID = '" + compId.Trim() + "' AND PARTY_ID = '" + tblE.Rows[0]["Party_Id"].ToString().Trim() + "'";
                            String BnNm = objTrn.GetStringVal(strSqlQry);

                            param.Add("C_ID", tblE.Rows[0]["Party_Id"].ToString().Trim());

                            if (BnNm != "" && BnNm != null)
                                param.Add("C_NM", BnNm);
                            else
                                param.Add("C_NM", tblE.Rows[0]["Party_Nm"].ToString().Trim());
                        }
                    }
                }

                int sno1 = 0;
                // sno1 counts distinct split numbers on the stay's charge rows, billed or not, so
                // it is nonzero whenever the stay has any charge.
                strSqlQry = "SELECT DISTINCT SPLIT_BILL_SNO FROM FC_ROOM_TRN WHERE COMPANY_ID='" + compId.Trim() + "' AND REG_NO=" + RegNO;
                DataTable tblSplitSno = objTrn.GetDataTable(strSqlQry);
                if (tblSplitSno.Rows.Count > 0)
                {
                    sno1 = tblSplitSno.Rows.Count;
                }
                // Bill_Cat "S" is set when the stay has charges and BB is 1 or NN is 1 or 2.
                if (sno1 > 0 && (bb_ind == 1 || NN_ind == 1 || NN_ind == 2)) param.Add("Bill_Cat", "S");



                param.Add("C_By", m_RndSettleType);
                param.Add("C_Dt", CurDtTm);
                param.Add("Update_By", m_RndSettleType);
                param.Add("Update_Dt", CurDtTm);
                param.Add("DD_IND", 1);

                // Util.Insert_Data builds the INSERT from the key/value pairs. For a reused bill
                // this replaces the row deleted earlier.
                strCmd = Util.Insert_Data("FC_BILL", param);
                retValue = objTrn.ExecuteQry(strCmd);

                param.Clear();

                //Update Taxes Table
                if (I16_Ind == 1 && J16_ind == 1)
                {
                    // With both I16 and J16 set, the bill's tax lines are rebuilt. Old lines are
                    // removed, and new ones sum, per Tax_Id, the split's FC_ROOM_TRN_T detail
                    // (Status null or 1) together with the FO_TAX-mapped charges that now carry
                    // this bill number. Example: 18 from detail plus 7 from mapped charges under
                    // one tax id gives a single line with T_T 25.
                    strSqlQry = " Delete from FC_BILL_T Where Company_Id = '" + compId.Trim() + "' and Bill_No=" + billNo;
                    retValue = objTrn.ExecuteQry(strSqlQry);

                    strSqlQry = "select Tax_Id,Sum(AMT) as AMT, Sum(TaxApplAmt) as TaxApplAmt from ( Select T_Id as Tax_Id, Sum(T_T) as Amt, SUM(" + m_isnull + "(T_A,0)) as TaxApplAmt " +
                                "from FC_ROOM_TRN_T Where Company_Id ='" + compId.Trim() + "' and Reg_No =" + RegNO + " " +
                                "And (Status is null or Status =1) And Sp_No =" + SplitBillNo + " Group BY T_Id " +
                                " Union All " +
                                "Select B.Tax_Id,Sum(A.Amt)as Amt,SUM(" + m_isnull + "(T_A,0)) as TaxApplAmt " +
                                "from FC_ROOM_TRN A inner join FO_TAX B on A.company_id=B.Company_Id and A.Revenue_Id=B.Revenue_Id " +
                                "Where A.Company_Id ='" + compId.Trim() + "' and A.Reg_No =" + RegNO +
                                " and Bill_No = " + billNo + " group by B.Tax_Id) A Group by Tax_Id";
                    DataTable tblG = objTrn.GetDataTable(strSqlQry);
                    if (tblG != null && tblG.Rows.Count > 0)
                    {
                        for (int i = 0; i < tblG.Rows.Count; i++)
                        {
                            // A new Hashtable for each row so no key from the previous line is
                            // carried over.
                            param = new Hashtable();

                            param.Add("COMPANY_ID", compId.Trim());
                            param.Add("Bill_No", billNo);
                            param.Add("T_ID", tblG.Rows[i]["Tax_Id"].ToString().Trim());
                            param.Add("T_A", tblG.Rows[i]["TaxApplAmt"].ToString().Trim());
                            param.Add("T_T", tblG.Rows[i]["Amt"].ToString().Trim());
                            param.Add("T_P", 0);

                            strCmd = Util.Insert_Data("FC_BILL_T", param);
                            retValue = objTrn.ExecuteQry(strCmd);
                            param.Clear();
                        }
                    }
                }
                //Update Taxes Table

                strUpdate = "Update FO_CHECKIN SET Update_By = '" + m_RndSettleType + "', Update_Dt = '" +
                            CurDtTm + "' Where  Company_Id = '" + compId.Trim() + "' And Reg_No = " + RegNO;
                // Audit stamp only; the result is overwritten before it is tested.
                retValue = objTrn.ExecuteQry(strUpdate);

                string SessionId = "";
                string SessionNm = "";
                string m_RegNo = "";
                string m_InGstNo = "";
                long m_C_I = 0;
                string m_StlMode = "1";
                long bill_no = 0;
                string m_refbilltyp = "S";
                string m_SetlTypeId = "B";
                long m_SetlNo = 0;
                string m_RevenueId_Prompt = "";

                m_RegNo = RegNO;
                // The bill number is now visible to fnCreateBillAndSettle; the failure paths below
                // put it back to 0.
                Ret_Orig_BillNo = billNo;

                // Reads the just-inserted bill back to get GS_NO (stored as InGs_No) and the
                // front-office number (REF_BILL_No). When the bill is not found, no settlement is
                // written, and the outcome depends on whatever result retValue holds at that
                // point.
                strSqlQry = "select gs_no, fo_bill_no from fc_bill where Company_id='" + compId.Trim() + "' and bill_no= " + Ret_Orig_BillNo;
                DataTable tblH = objTrn.GetDataTable(strSqlQry);
                if (tblH.Rows.Count > 0)
                {
                    m_InGstNo = tblH.Rows[0]["gs_no"].ToString().Trim();
                    bill_no = Convert.ToInt64(tblH.Rows[0]["fo_bill_no"].ToString().Trim());

                    // Revenue id for settlement mode "1", copied onto the settlement row.
                    strSqlQry = "select revenue_id from fc_bill_settle_mode where Company_id='" + compId.Trim() + "' and setl_mode_Id ='" + m_StlMode + "'";
                    m_RevenueId_Prompt = objTrn.GetStringVal(strSqlQry);


                    // Settlement numbers come from FC_TRN_SNO type 'S'; for example, Trn_SNo 300
                    // gives Setl_No 301. With no such row the method returns a message, which the
                    // caller treats as failure, and closes with false.
                    strSqlQry = "Select Trn_SNo from FC_TRN_SNO where Company_Id = '" + compId.Trim() + "' and Upper(Trn_Ty_ID) = '" + m_refbilltyp + "'";
                    DataTable dtI = objTrn.GetDataTable(strSqlQry);
                    if (dtI != null && dtI.Rows.Count > 0)
                    {
                        if (dtI.Rows[0]["Trn_SNo"].ToString().Trim() != "")
                            m_SetlNo = Convert.ToInt64(dtI.Rows[0]["Trn_SNo"].ToString().Trim()) + 1;
                        else
                            m_SetlNo = 1;
                    }
                    else
                    {
                        Ret_Orig_BillNo = 0;
                        retValue = "Transaction Serial No for Type [" + m_refbilltyp + "]";
                        objTrn.CloseConnection(false);
                        return retValue;
                    }

                    strSqlQry = "Update FC_TRN_SNO Set Trn_SNo = " + m_SetlNo + " Where Company_Id = '" + compId.Trim() + "' and Upper(Trn_Ty_Id) = '" +
                                m_refbilltyp.Trim().ToUpper() + "'";
                    success = objTrn.ExecuteQry(strSqlQry);

                    strSqlQry = "Select * from FC_BILL_SETL Where  Company_Id = '" + compId.Trim() + "' And Outlet_Id = ' ' And Bill_Ty_Id = '" + m_SetlTypeId + "' And  Bill_No = " + Ret_Orig_BillNo + " And Setl_TyPE_Id = '" + m_refbilltyp + "' And  Setl_No = " + m_SetlNo;
                    Hashtable Param1214 = new Hashtable();

                    Param1214.Add("Company_Id", compId.Trim());
                    Param1214.Add("Bill_Ty_Id", m_SetlTypeId);
                    Param1214.Add("Bill_No", Ret_Orig_BillNo);
                    Param1214.Add("Outlet_Id", " ");
                    Param1214.Add("Setl_Type_Id", m_refbilltyp);
                    Param1214.Add("Setl_No", m_SetlNo);
                    // A single settlement line with amount "0", tied to both the internal and the
                    // front-office bill number.
                    Param1214.Add("Setl_SNo", 1);
                    Param1214.Add("Setl_Dt", AccDt);
                    Param1214.Add("Setl_Mode_Id", m_StlMode);
                    Param1214.Add("Revenue_Id", m_RevenueId_Prompt);

                    Param1214.Add("REF_BILL_No", bill_no);

                    // fnSession returns true unless an exception occurred, so when no session
                    // window matches, Session_Id is added as an empty string.
                    if (fnSession(ref SessionId, ref SessionNm, objTrn, CurDtTm))
                    {
                        Param1214.Add("Session_Id", SessionId);
                    }

                    Param1214.Add("Setl_Amt", "0");
                    Param1214.Add("F_Reg_No", m_RegNo);

                    Param1214.Add("C_By", m_RndSettleType);
                    Param1214.Add("C_Dt", CurDtTm);
                    Param1214.Add("Update_By", m_RndSettleType);
                    Param1214.Add("Update_Dt", CurDtTm);

                    // The user's c_i is copied only when it is nonzero.
                    strSqlQry = " select c_i from mst_user where company_id = '" + compId.Trim() +
                                "' and user_id ='" + m_RndSettleType + "'";
                    DataTable tblJ = objTrn.GetDataTable(strSqlQry);
                    if (tblJ != null && tblJ.Rows.Count > 0)
                    {
                        if (tblJ.Rows[0]["c_i"].ToString().Trim() != "") m_C_I = Convert.ToInt64(tblJ.Rows[0]["c_i"].ToString().Trim());
                    }

                    if (m_C_I != 0) Param1214.Add("c_i", m_C_I);


                    //#Below Add for Gst No on [FO_GSTNO) & update it's No Control table [AAMST0M0911] for [FO Folio]
                    if ((tax_ind == 1) && (m_StlMode != "4"))
                    {
                        // Gst_No is empty at this point, so every taxed bill draws a new number
                        // from fnRetGstno. With m_StlMode fixed at "1", the mode test does not
                        // exclude anything.
                        if (Gst_No == "")
                            Gst_No = fnRetGstno(CurDtTm, compId, objTrn, m_RndSettleType);

                        Param1214.Add("Gs_No", Gst_No);
                    }

                    if (m_InGstNo != "")
                        Param1214.Add("InGs_No", m_InGstNo);


                    strCmd = Util.Insert_Data("FC_BILL_SETL", Param1214);
                    // retValue now holds this insert's result, and that is the value tested below;
                    // the result of the status update that follows is kept in success and not
                    // tested.
                    retValue = objTrn.ExecuteQry(strCmd);
                    Param1214.Clear();

                    // Status 5 is set only on this bill and only where its date matches AccDt.
                    strSqlQry = "Update FC_BILL SEt Bill_Status_Ind = 5"
                                + " , Update_By = '" + m_RndSettleType + "', Update_Dt = '" + CurDtTm + "'  "
                                + "Where Company_Id = '" + compId.Trim() + "' and Bill_No = " + Ret_Orig_BillNo + " And Bill_Dt = '" + AccDt + "'";
                    success = objTrn.ExecuteQry(strSqlQry);
                }

                // The outcome depends solely on the last result assigned to retValue: "1" closes
                // with true and returns "". Any other result closes with false, puts
                // Ret_Orig_BillNo back to 0 and returns "Error".
                if (retValue == "1")
                {
                    retValue = "";
                    objTrn.CloseConnection(true);
                }
                else
                {
                    Ret_Orig_BillNo = 0;
                    retValue = "Error";
                    objTrn.CloseConnection(false);
                }


            }
            catch (Exception ex)
            {
                // On an exception the bill number is cleared and the connection closed with false,
                // so the caller skips checkout.
                Ret_Orig_BillNo = 0;
                retValue = "Error";
                LogFileError(ex.ToString());
                objTrn.CloseConnection(false);
            }
            return retValue;
        }


        /// <summary>
        /// Looks up the PS_Session row whose Start_Tm to End_Tm window contains the time of day of
        /// CurDtTime, compared as "HH:mm:ss" text. When windows overlap, the first row returned
        /// wins. No match leaves both ref values unchanged and still returns true; only an
        /// exception, such as unparseable date text, returns false.
        /// </summary>
        private bool fnSession(ref string SessionId, ref string SessionNm
                , DBConTrn objTrn, string CurDtTime)        //FO
        {
            bool IsReady = true;

            try
            {

                string m_CmdStr = "", dtTym = "";

                dtTym = Convert.ToDateTime(CurDtTime).ToString("HH:mm:ss");

                m_CmdStr = "Select Session_Id, Session_Nm From PS_Session Where '" + dtTym + "' Between Start_Tm and End_Tm";

                DataTable m_DataTable = objTrn.GetDataTable(m_CmdStr);

                if (m_DataTable != null && m_DataTable.Rows.Count > 0)
                {
                    SessionId = m_DataTable.Rows[0]["Session_Id"].ToString().Trim();
                    SessionNm = m_DataTable.Rows[0]["Session_Nm"].ToString().Trim();
                }
            }
            catch (Exception)
            {
                IsReady = false;
            }

            return IsReady;
        }



        /// <summary>
        /// Hands out the next 'FO' number from AAMST0M0911 and writes the increased counter back
        /// through the caller's transaction. Example: prf "FO" and gs_s_no 41 give "FO42". With no
        /// row, a row with prefix "FO" and counter 1 is inserted, and the returned text is built
        /// from m_Prf, which is only read from an existing row. Results longer than 16 characters
        /// are cut to 16.
        /// </summary>
        private string fnRetGstno(string CurDtTm, string compId, DBConTrn objTrn, string UserId)
        {
            string m_WhereSt_LS = "";
            string m_Prf = "";
            long m_Gs_No =0;
            string m_GSNUMERIC = "";

            m_WhereSt_LS = " select * from AAMST0M0911 where company_id='" + compId.Trim() + "' and gs_ty='FO'";

            DataTable m_DTableGstNo = objTrn.GetDataTable(m_WhereSt_LS);

            if (m_DTableGstNo != null && m_DTableGstNo.Rows.Count > 0)
            {
                if (m_DTableGstNo.Rows[0]["gs_s_no"].ToString().Trim() != "")
                    m_Gs_No = Convert.ToInt64(m_DTableGstNo.Rows[0]["gs_s_no"].ToString().Trim());
                m_Prf = m_DTableGstNo.Rows[0]["prf"].ToString().Trim();
                m_Gs_No = m_Gs_No + 1;
                m_WhereSt_LS = "update AAMST0M0911 set gs_s_no = '" + m_Gs_No + "', UPDATE_BY = '" + UserId + "' , UPDATE_dt = '" + CurDtTm + "' where company_id = '" + compId.Trim() + "' and gs_ty = 'FO'";
                string m_Xectg_lsg = objTrn.ExecuteQry(m_WhereSt_LS);
            }
            else
            {
                m_Gs_No = m_Gs_No + 1;
                Hashtable Param1215 = new Hashtable();

                Param1215.Add("company_id", compId.Trim());
                Param1215.Add("GS_TY", "FO");
                Param1215.Add("prf", "FO");
                Param1215.Add("gs_s_no", m_Gs_No);
                Param1215.Add("UPDATE_BY", UserId);
                Param1215.Add("UPDATE_dt", CurDtTm);

                m_WhereSt_LS = Util.Insert_Data("AAMST0M0911", Param1215);
                string m_Xectg_lsg = objTrn.ExecuteQry(m_WhereSt_LS);
                Param1215.Clear();
            }
            m_GSNUMERIC = m_Prf + m_Gs_No.ToString();
            if (m_GSNUMERIC.Length > 16) m_GSNUMERIC = m_GSNUMERIC.Substring(0, 16);

            return m_GSNUMERIC;
        }


        /// <summary>
        /// "0" gives "". Otherwise the first five characters are taken and ":" replaced by ".", so
        /// "14:35:10" gives "14.35". Text with no colon in its first five characters gives "", and
        /// text shorter than five characters makes Substring throw.
        /// </summary>
        private string Hour24Format(string ServerTime)
        {
            string strSerTime = "";
            string fnstr = "";

            if (ServerTime == "0")
            {
                return fnstr;
            }
            else
            {
                strSerTime = ServerTime.Substring(0, 5);
                if (strSerTime.Contains(':')) fnstr = strSerTime.Replace(":", ".");
                return fnstr;
            }
        }


        /// <summary>
        /// Totals one split's unbilled charges by revenue bill group. Debits count as positive and
        /// credits as negative. Groups R, T and D have their own totals, and every other group,
        /// including a revenue missing from FC_REVENUE, falls into the "other" total. Results are
        /// formatted "0.00". An empty table is returned when the split has no unbilled rows.
        /// </summary>
        private Hashtable fnGetChargeAmounts(string CompanyId, string RegNos, string BILLNO, DBConTrn _objTrn)
        {
            Hashtable ht = new Hashtable();
            DataTable drTrns = new DataTable();

            string strSqlQry = "Select REg_No,Room_No,isnull(DrCr_Ind,0) as DrCr_Ind, isnull(Amt,0) as Amt,a.Revenue_Id,b.Bill_Gr_ID from FC_ROOM_TRN  A left join  FC_REVENUE B on A.company_id=B.company_id and A.Revenue_id=B.Revenue_id where a.Company_Id = '" + CompanyId + "' and  Reg_No in (" + RegNos + ") and Bill_No Is Null and  Split_Bill_SNo = " + BILLNO + "  Order By Split_Bill_SNo";
            drTrns = _objTrn.GetDataTable(strSqlQry);
            if (drTrns.Rows.Count > 0)
            {
                string Bill_gr_ID = "", roomno = "", REG_NO_Prompt = "";
                int DRCR_Ind_Prompt = 0;
                decimal AmtPrompt = 0, TotDr = 0, TotCr = 0, TotalAmt = 0, TEMP = 0, TotR = 0, TotT = 0, TotD = 0, TotO = 0;
                int Cnt = 0;
                for (Cnt = 0; Cnt < drTrns.Rows.Count; Cnt++)
                {
                    Bill_gr_ID = "";
                    roomno = "";
                    REG_NO_Prompt = "";
                    DRCR_Ind_Prompt = 0;
                    AmtPrompt = 0;
                    TEMP = 0;
                    Bill_gr_ID = drTrns.Rows[Cnt]["Bill_Gr_ID"].ToString().Trim();
                    REG_NO_Prompt = drTrns.Rows[Cnt]["REg_No"].ToString().Trim();
                    roomno = drTrns.Rows[Cnt]["Room_No"].ToString().Trim();
                    DRCR_Ind_Prompt = Convert.ToInt16(drTrns.Rows[Cnt]["DrCr_Ind"].ToString().Trim());
                    AmtPrompt = Convert.ToDecimal(drTrns.Rows[Cnt]["Amt"].ToString().Trim());
                    if (DRCR_Ind_Prompt == 1)
                    {
                        TEMP = AmtPrompt;
                        TotDr += AmtPrompt;
                    }
                    else
                    {
                        TEMP = AmtPrompt * -1;
                        TotCr += AmtPrompt;
                    }

                    // Example: R debit 1000, T debit 120 and D credit 50 give C_R_Tot 1000.00,
                    // C_T_Tot 120.00, C_D_Tot -50.00 and TotChargeAmt 1070.00.
                    switch (Bill_gr_ID)
                    {
                        case "R":
                            TotR += TEMP;
                            break;
                        case "T":
                            TotT += TEMP;
                            break;
                        case "D":
                            TotD += TEMP;
                            break;
                        default:
                            TotO += TEMP;
                            break;
                    }
                }
                TotalAmt = TotR + TotT + TotD + TotO;
                strSqlQry = "";
                // C_Fo_Amt is a plain SUM of Amt over the listed Ref_Trn_Ty_Id values, with no
                // debit/credit sign applied, unlike the group totals above.
                strSqlQry = " Select isnull(SUM(Amt),0) as Amt from  FC_ROOM_TRN where  Company_Id = '" + CompanyId +
                         "' and  Reg_No in  (" + RegNos + ") and Bill_No Is Null and   " +
                         "Split_Bill_SNo = " + BILLNO + " and Ref_Trn_Ty_Id in ('R','P','E','N','G','Z')";

                decimal C_Fo_Amt = Convert.ToDecimal(_objTrn.GetStringVal(strSqlQry));
                ht.Add("TotChargeAmt", TotalAmt.ToString("0.00"));
                ht.Add("C_R_Tot", TotR.ToString("0.00"));
                ht.Add("C_T_Tot", TotT.ToString("0.00"));
                ht.Add("C_D_Tot", TotD.ToString("0.00"));
                ht.Add("C_O_Tot", TotO.ToString("0.00"));
                ht.Add("C_Fo_Amt", C_Fo_Amt.ToString("0.00"));
            }
            return ht;
        }

        /// <summary>
        /// Writes to CreateBill\BillError.txt under the application base directory, creating the
        /// folder if needed. A new file starts with its own timestamp and path; later entries begin
        /// with "Date :" and the local time. Any failure is rethrown as a new Exception. Because
        /// the callers call this from inside their catch blocks, that exception escapes those
        /// methods.
        /// </summary>
        public void LogFileError(string Logerrors)
        {

            string ErrFileDir = System.AppDomain.CurrentDomain.BaseDirectory + "CreateBill\\";
            String ErrFilePth = System.AppDomain.CurrentDomain.BaseDirectory + "CreateBill\\BillError.txt";
            try
            {
                if (!System.IO.Directory.Exists(ErrFileDir))
                {
                    // CreateDirectory does nothing when the folder already exists, so running this
                    // outside the lock is harmless if two threads reach it at once.
                    System.IO.Directory.CreateDirectory(ErrFileDir);
                }
                lock (logFileLock)
                {
                    if (!System.IO.File.Exists(ErrFilePth))
                    {
                        using (System.IO.StreamWriter createText = System.IO.File.CreateText(ErrFilePth))
                        {
                            createText.WriteLine(System.IO.File.GetLastWriteTime(ErrFilePth) + System.Environment.NewLine + ErrFilePth + System.Environment.NewLine + Logerrors + System.Environment.NewLine);
                        }
                    }
                    else
                    {
                        System.IO.File.AppendAllText(ErrFilePth, "Date :" + DateTime.Now + System.Environment.NewLine + Logerrors + System.Environment.NewLine);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new System.Exception(ex.Message + ex.StackTrace);
            }

        }

        /// <summary>
        /// Runs the checkout on a second DBConTrn after billing. It flags split bills as settled
        /// and returns early in mode "R". Unless a late-checkout flag is set and when no bill or
        /// charge is open, it checks out the main room. It then transfers and checks out linked
        /// rooms, stamps FO_CHECKIN and cancels blocks when F6 is set. Returns true when the end is
        /// reached, and false when the main room cannot be checked out, a linked-room transfer
        /// fails, or an exception occurs. bFinalBill reports whether the main room was checked out.
        /// </summary>
        private bool fnCreateAdjAndCheckOut(ref bool bFinalBill, long Split_First_Bill_No, string AccDt, string LateChkOut, string RegNo, string Ret_Orig_BillNo, int Sharer_Ind, long shGstId, string Mode, ref string ErrMsg, string j1_Ind, string m_CompId, string glbalTm, string ConStr, string compId)
        {
            bool Ret = false;
            DBConTrn objTrn = new DBConTrn();
            objTrn = new DBConTrn(ConStr);
            objTrn.OpenConnection();
            try
            {
                long pNoOfBills = 0, pPendingChrg = 0;
                long mRegNo = 0;
                string p_Guest_Nm = "", m_ArrivalDt = "", strServerDt = "", m_DepartureDt = "", m_RoomNo = "", servDtTme = "", servTme = "", m_strServerDt = "";
                int ShrGstCount = 0;

                string SetlRet = "", strUpdate1 = "";

                bFinalBill = false;

                string strSqlQry = "", strWhereHMCheckInProps = "";
                int NN_Ind = 0, P2_Ind = 0;
                string m_strSession = "ADM";

                // With no offset the server's GETDATE() is used; otherwise SYSDATETIMEOFFSET() is
                // shifted by glbalTm. Style 101 gives mm/dd/yyyy and 108 gives hh:mi:ss, so
                // CURDTTM takes the form "mm/dd/yyyy hh:mi:ss".
                if (glbalTm.Trim() == "") strSqlQry = "SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),108) AS CURDTTM, CONVERT(VARCHAR,GETDATE(),101) AS CURDT, CONVERT(VARCHAR,GETDATE(),108) AS CURTM";
                else
                    strSqlQry = "SELECT (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + glbalTm.Trim() + "')) ,108),8)  AS CURDTTM, (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')) ,101)) AS CURDT, LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + glbalTm.Trim() + "')) ,108),8) AS CURTM";

                DataTable dtCDt = objTrn.GetDataTable(strSqlQry);
                if (dtCDt != null && dtCDt.Rows.Count > 0)
                {
                    strServerDt = dtCDt.Rows[0]["CURDTTM"].ToString().Trim();
                    servDtTme = dtCDt.Rows[0]["CURDT"].ToString().Trim();
                    servTme = dtCDt.Rows[0]["CURTM"].ToString().Trim();
                }

                int m_U1Ind = 0; int m_T2_Ind = 0;
                strSqlQry = "SELECT ISNULL(BB_IND,0) AS BB_IND,ISNULL(NN_IND,0) AS NN_IND,ISNULL(K3_IND,0) AS K3_IND, ISNULL(M3_IND,0) AS M3_IND, ISNULL(I16_IND,0) AS I16_IND, ISNULL(J16_IND,0) AS J16_IND, ISNULL(C16_ID,'') AS C16_ID,ISNULL(HH_IND,0) AS HH_IND,ISNULL(P2_IND,0) AS P2_IND FROM FO_CONT WHERE COMPANY_ID = '" + compId.Trim() + "'";
                DataTable tblBnD_Flr = objTrn.GetDataTable(strSqlQry);
                if (tblBnD_Flr != null && tblBnD_Flr.Rows.Count > 0)
                {
                    // I16 is kept as m_U1Ind and J16 as m_T2_Ind; they decide below whether zero
                    // open bills counts as one.
                    m_U1Ind = Convert.ToInt32(tblBnD_Flr.Rows[0]["I16_IND"].ToString().Trim());
                    m_T2_Ind = Convert.ToInt32(tblBnD_Flr.Rows[0]["J16_IND"].ToString().Trim());
                    P2_Ind = Convert.ToInt32(tblBnD_Flr.Rows[0]["P2_IND"].ToString().Trim());
                    NN_Ind = Convert.ToInt32(tblBnD_Flr.Rows[0]["NN_IND"].ToString().Trim());
                }

                // Marks every bill of this split group dated AccDt as split-settled, once only,
                // since rows already flagged are excluded by the IS NULL test.
                if (Split_First_Bill_No != 0)
                {
                    strSqlQry = "Update FC_BILL Set Split_Bill_Setl_Ind = 1, Update_By = '" + m_strSession +
                                "', Update_Dt = '" + strServerDt + "' Where Company_ID = '" + compId.Trim() +
                                "' and  Split_First_Bill_No = " + Split_First_Bill_No +
                                " And Split_Bill_Setl_Ind Is NULL And  Bill_Dt = '" + AccDt + "'";
                    SetlRet = objTrn.ExecuteQry(strSqlQry);
                }
                if (Mode == "R")
                {
                    Ret = true;
                    return Ret;
                }
                // An empty LateChkOut, as passed by fnCreateBillAndSettle, runs the full checkout.
                if (LateChkOut == "")
                {
                    // Counts bills still at status 1. Bills settled by fnCreateBill are at status
                    // 5, so after a normal billing run this is usually 0.
                    strSqlQry = "Select Count(*) as NoOfBills from FC_BILL Where Company_Id ='" + compId.Trim() + "' and Bill_status_Ind = 1 and Reg_No =" + RegNo;
                    DataTable tblBillCount = objTrn.GetDataTable(strSqlQry);
                    if (tblBillCount != null && tblBillCount.Rows.Count > 0)
                    {
                        if (tblBillCount.Rows[0]["NoOfBills"].ToString().Trim() != "")
                            pNoOfBills = Convert.ToInt64(tblBillCount.Rows[0]["NoOfBills"].ToString().Trim());
                    }

                    // Pending charges include those of rooms linked under this registration in
                    // FC_ROOM_LINK.
                    strSqlQry = "Select Count(*) as PendChrs from FC_ROOM_TRN Where Company_Id ='" + compId.Trim() + "' and (Reg_No = " + RegNo + " or Reg_No in (Select Link_Reg_No from FC_ROOM_LINK Where Company_Id = '" + compId.Trim() + "' and Parent_Reg_No = " + RegNo + ")) And Bill_No is null";
                    DataTable tblPendingCharge = objTrn.GetDataTable(strSqlQry);
                    if (tblPendingCharge != null && tblPendingCharge.Rows.Count > 0)
                    {
                        if (tblPendingCharge.Rows[0]["PendChrs"].ToString().Trim() != "")
                            pPendingChrg = Convert.ToInt64(tblPendingCharge.Rows[0]["PendChrs"].ToString().Trim());
                    }

                    if ((m_U1Ind == 1 && m_T2_Ind == 1) && pNoOfBills == 0) pNoOfBills = 1;

                    // Zero open bills is treated as one, so a stay whose bills are all settled can
                    // check out. Example: count 0 becomes 1, and with no pending charge the room
                    // is checked out; with two open bills no room is checked out, yet the method
                    // still returns true.
                    if (pNoOfBills == 0) pNoOfBills = 1;

                    if (pNoOfBills == 1 && pPendingChrg == 0)
                    {
                        strSqlQry = "Select Guest1_Nm,convert(varchar,Arrival_Dt,101) As ArrDt,Room_No,CONVERT(varchar,Departure_Dt,101) AS DepDt From FO_CHECKIN Where Company_Id = '" + compId.Trim() + "' And Reg_No = " + RegNo;
                        DataTable tblStay = objTrn.GetDataTable(strSqlQry);
                        if (tblStay != null && tblStay.Rows.Count > 0)
                        {
                            m_ArrivalDt = tblStay.Rows[0]["ArrDt"].ToString().Trim();
                            m_DepartureDt = tblStay.Rows[0]["DepDt"].ToString().Trim();
                            p_Guest_Nm = tblStay.Rows[0]["Guest1_Nm"].ToString().Trim();
                            m_RoomNo = tblStay.Rows[0]["Room_No"].ToString().Trim();
                        }


                        // Failure here closes the transaction with false and returns false,
                        // leaving fnRoomCheckOut's message in ErrMsg.
                        if (!fnRoomCheckOut(m_RoomNo, p_Guest_Nm, servDtTme, servTme, m_ArrivalDt, m_DepartureDt, AccDt, ref ErrMsg, j1_Ind, m_CompId, glbalTm, objTrn, compId))
                        {
                            objTrn.CloseConnection(false);
                            return Ret;
                        }

                        bFinalBill = true;
                        // A_Ind 1 on the settled bill records that it closed the stay;
                        // Ret_Orig_BillNo is the bill number as text.
                        strSqlQry = "Update FC_BILL SET A_Ind = 1 Where Company_Id = '" + compId.Trim() + "' and  Bill_No = " + Ret_Orig_BillNo + " And Bill_Dt = '" + AccDt + "'";
                        SetlRet = objTrn.ExecuteQry(strSqlQry);
                    }
                }
                // Each linked registration whose stay is still active (Status_Ind "1") first has
                // its balance on this bill moved to the parent. Its room is then checked out under
                // the same open-bill and pending-charge conditions, and that checkout's result is
                // not tested.
                strSqlQry = "Select  Link_Reg_No from FC_ROOM_LINK Where Company_Id = '" + compId.Trim() + "' and Parent_Reg_No = " + RegNo;
                DataTable tblLinkRoom = objTrn.GetDataTable(strSqlQry);
                if (tblLinkRoom != null && tblLinkRoom.Rows.Count > 0)
                {
                    for (int i = 0; i < tblLinkRoom.Rows.Count; i++)
                    {
                        if (tblLinkRoom.Rows[i]["Link_Reg_No"].ToString().Trim() != "")
                            mRegNo = Convert.ToInt64(tblLinkRoom.Rows[i]["Link_Reg_No"].ToString().Trim());
                        else
                            mRegNo = 0;

                        strSqlQry = "Select Room_No,Status_Ind from FO_CHECKIN Where Company_Id = '" + compId.Trim() + "' and  Reg_No = " + mRegNo;
                        DataTable tblCheckIn = objTrn.GetDataTable(strSqlQry);
                        if (tblCheckIn != null && tblCheckIn.Rows.Count > 0)
                        {
                            if (tblCheckIn.Rows[0]["Status_Ind"].ToString().Trim() == "1")
                            {
                                //CR/DR Trfr
                                if (!fnCreateDrCrTrnsfForLinkRoom(tblCheckIn.Rows[0]["Room_No"].ToString().Trim(), Convert.ToInt64(Ret_Orig_BillNo), Convert.ToInt64(RegNo), AccDt, glbalTm, compId, objTrn))
                                {
                                    objTrn.CloseConnection(false);
                                    return Ret = false;
                                }

                                if (LateChkOut == "")
                                {
                                    if (pNoOfBills == 1 && pPendingChrg == 0)
                                    {
                                        strSqlQry = "Select Guest1_Nm,convert(varchar,Arrival_Dt,101) As ArrDt,Room_No,CONVERT(varchar,Departure_Dt,101) AS DepDt From FO_CHECKIN Where Company_Id = '" + compId.Trim() + "' And Reg_No = " + mRegNo;
                                        DataTable tblStay = objTrn.GetDataTable(strSqlQry);
                                        if (tblStay != null && tblStay.Rows.Count > 0)
                                        {
                                            m_ArrivalDt = tblStay.Rows[0]["ArrDt"].ToString().Trim();
                                            m_DepartureDt = tblStay.Rows[0]["DepDt"].ToString().Trim();
                                            p_Guest_Nm = tblStay.Rows[0]["Guest1_Nm"].ToString().Trim();
                                            m_RoomNo = tblStay.Rows[0]["Room_No"].ToString().Trim();
                                        }

                                        fnRoomCheckOut(m_RoomNo, p_Guest_Nm, servDtTme, servTme, m_ArrivalDt, m_DepartureDt, AccDt, ref ErrMsg, j1_Ind, m_CompId, glbalTm, objTrn, compId);
                                    }
                                }
                            }
                        }
                    }
                }

                // Runs only for a sharer with a guest id. fnCreateBillAndSettle passes 0 for both,
                // so from there this block is skipped.
                if ((NN_Ind == 1 || NN_Ind == 2) && (P2_Ind == 1 || P2_Ind == 2) && Sharer_Ind == 1 && shGstId != 0)
                {
                    strSqlQry = "Select convert(varchar,Arrival_Dt,101) + ' ' + convert(varchar,Arrival_Dt,108) AS Arrival_Dt,convert(varchar,Departure_Dt,101) + ' ' + convert(varchar,Departure_Dt,108) AS Departure_Dt From FO_CHECKIN Where  Company_Id = '" + compId.Trim() + "' And Reg_No = " + RegNo;
                    DataTable tblStayOrigRegNo = objTrn.GetDataTable(strSqlQry);
                    if (tblStayOrigRegNo != null && tblStayOrigRegNo.Rows.Count > 0)
                    {
                        m_strServerDt = tblStayOrigRegNo.Rows[0]["Arrival_Dt"].ToString().Trim();
                    }

                    ShrGstCount = 0;
                    strSqlQry = "Select ISNULL(Cc_Ind,0) AS Cc_Ind from Fo_Cont Where Company_Id = '" + compId.Trim() + "'";
                    DataTable tblFOCont = objTrn.GetDataTable(strSqlQry);
                    if (tblFOCont != null && tblFOCont.Rows.Count > 0)
                    {
                        ShrGstCount = Convert.ToInt32(tblFOCont.Rows[0]["Cc_Ind"].ToString().Trim());
                    }
                    // With Cc_Ind 0, departure is the current time. Otherwise, when the account
                    // date is behind the current date and AccDt equals it, departure is that
                    // account date at 23:59:59. Example: account date one day behind gives
                    // DATEDIFF 1 and the 23:59:59 stamp.
                    if (ShrGstCount == 0)
                    {
                        strWhereHMCheckInProps = ", Ar_Dt = '" + m_strServerDt + "', Dr_Dt = '" + strServerDt + "'";
                    }
                    else
                    {
                        strSqlQry = "SELECT DATEDIFF(D, '" + Acc_Dt("1", glbalTm, compId, objTrn).Trim() + "','" + servDtTme + "')";
                        String strDifd = objTrn.GetStringVal(strSqlQry);
                        int lngDifd = 0;
                        if (strDifd != "") lngDifd = Convert.ToInt32(strDifd);

                        if (lngDifd > 0 && AccDt == Acc_Dt("1", glbalTm, compId, objTrn).Trim())
                        {
                            strWhereHMCheckInProps = ", Ar_Dt = '" + m_strServerDt + "', Dr_Dt = '" + Acc_Dt("1", glbalTm, compId, objTrn).Trim() + " 23:59:59'";
                        }
                        else
                        {
                            strWhereHMCheckInProps = ", Ar_Dt = '" + m_strServerDt + "', Dr_Dt = '" + strServerDt + "'";
                        }
                    }
                }

                // Late checkout adds B_Ind = 1 to the extra column text.
                if (LateChkOut == "1") strWhereHMCheckInProps = strWhereHMCheckInProps + " , B_Ind = 1";

                // Audit stamp on the main stay.
                strSqlQry = "Update FO_CHECKIN Set Update_By = '" + m_strSession + "', Update_Dt = '" +
                            strServerDt + "' Where Company_Id = '" + compId.Trim() + "' and Reg_No = " + RegNo;
                SetlRet = objTrn.ExecuteQry(strSqlQry);


                Ret = true;


                // With FO_CONTROL F6 set and the stay having an At1_Dt, each AAFC0M0079 block id
                // for the stay with c_ind 1 loses its TRN_IND 8 room-position rows, and its
                // FO_ROOM_BLOCK row is set to status 9. The AAFC0M0079 rows are then removed.
                int flg1 = 0;
                strSqlQry = "SELECT ISNULL( F6_IND,0) AS F6_IND  FROM  FO_CONTROL WHERE COMPANY_ID ='" + compId + "'";
                DataTable it = objTrn.GetDataTable(strSqlQry);
                if (it != null && it.Rows.Count > 0)
                {
                    if (it.Rows[0]["F6_IND"].ToString().Trim() != "") flg1 = Convert.ToInt32(it.Rows[0]["F6_IND"].ToString().Trim());
                }

                if (flg1 == 1)
                {
                    strSqlQry = "select convert(varchar,At1_Dt,101) + ' ' + convert(varchar,At1_Dt,108) AS At1_Dt From FO_CHECKIN Where Company_Id ='" + compId.Trim() + "' and Reg_No =" + RegNo;
                    DataTable tblAT1 = objTrn.GetDataTable(strSqlQry);
                    if (tblAT1 != null && tblAT1.Rows.Count > 0)
                    {
                        if (tblAT1.Rows[0]["At1_Dt"].ToString().Trim() != "")
                        {
                            strSqlQry = "Select B_Id from AAFC0M0079 where Company_Id = '" + compId.Trim() + "' and R_N =" + RegNo + " and B_Id is not null and c_ind =1";
                            DataTable tblN=objTrn.GetDataTable(strSqlQry);
                            if (tblN != null && tblN.Rows.Count > 0)
                            {
                                for (int i = 0; i < tblN.Rows.Count; i++)
                                {
                                    strSqlQry = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = '" + compId.Trim() + "' AND REG_BLOCK_NO = " + tblN.Rows[i]["B_Id"].ToString().Trim() + " AND TRN_IND = 8";
                                    strUpdate1 = objTrn.ExecuteQry(strSqlQry);
                                    strSqlQry = "Update FO_ROOM_BLOCK Set Narration='Block Cancelled by Prog', Block_status=9,Update_By='" + m_strSession + "', Update_Dt='" + strServerDt + "' Where Company_Id='" + compId.Trim() + "' and Block_Sno=" + tblN.Rows[i]["B_Id"].ToString().Trim() + " and A_Ind =8";
                                    SetlRet = objTrn.ExecuteQry(strSqlQry);
                                }
                            }

                            strSqlQry = "Delete from AAFC0M0079 where Company_Id = '" + compId.Trim() + "' and R_N =" + RegNo + " and c_ind = 1";
                            strUpdate1 = objTrn.ExecuteQry(strSqlQry);
                        }
                    }
                }


                // Closes with true once all steps have run; the results of the individual
                // ExecuteQry calls are not checked.
                objTrn.CloseConnection(true);
            }
            catch (Exception)
            {
                // Any exception closes the transaction with false and reports failure.
                objTrn.CloseConnection(false);
                return Ret = false;
            }

            return Ret;
        }



        /// <summary>
        /// Checks one room out inside the caller's DBConTrn; it neither opens nor closes that
        /// connection. The registration is taken from the room's current Reg_No (Counter), not from
        /// the caller. Returns false only for an empty room number or a room with no registration,
        /// setting ErrMsg in the second case. Every other step runs without testing its result, and
        /// the method then returns true.
        /// </summary>
        public bool fnRoomCheckOut(string Roomno, string CC_Guest_Nm, string CC_CurDt, string CC_CurTm, string CC_Checkin_Dt, string CC_Checkout_Dt, string Setl_Dt, ref string ErrMsg, string j1_Ind, string m_CompId, string glbalTm, DBConTrn objTrn, string compId)
        {
            bool ReturnValue = false;
            long Counter = 0;
            string RetValue = "", RetValue1 = "", RetValue2 = "";
            string m_GuestId = "", m_Guest_Status_Id = "", m_GuestTitle_Id = "", m_GuestNm = "", m_ArrivalDt = "", m_DepartureDt = "", m_RoomNo = "", m_ModeOfPayment = "", m_I5_No = "";
            int m_NightsCount = 0, m_Pax = 0, m_AdditionalType = 0;
            int m_HFD_F = 0, m_ARefD = 0, m_CC_Ind = 0, m_ACANCIN = 0, m_Sharing_Ind = 0;
            double m_AmtTariff = 0, TotalBillAmt = 0;
            bool m_AMendForMultiSt = false;
            bool IsItPayMst = false;
            string m_RndSettleType = "ADM";
            DataTable dtFG = new DataTable();


            if (Roomno == "") return ReturnValue = false;

            // A room of category 'P' is treated as a pay master; this changes the room status
            // written below and whether guest history is recorded.
            IsItPayMst = fnIsItPayMst(Roomno, compId, objTrn);

            string m_WhereSt_LS = "", cur_DTTM = "", cur_DT = "", cur_TM = "";

            // Same clock as fnCreateAdjAndCheckOut, but CURTM keeps only hh:mi: SUBSTRING from
            // position 0 with length 6 returns five characters, so "14:35:10" becomes "14:35".
            if (glbalTm.Trim() == "")
                m_WhereSt_LS = "SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),108) AS CURDTTM, CONVERT(VARCHAR,GETDATE(),101) AS CURDT, SUBSTRING(CONVERT(VARCHAR,GETDATE(),108),0,6) AS CURTM";
            else
                m_WhereSt_LS = "SELECT  (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + glbalTm.Trim() + "')) ,108),8)  AS CURDTTM,  (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')) ,101)) AS CURDT, SUBSTRING(CONVERT(VARCHAR,SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + glbalTm.Trim() + "'),108),0,6) AS CURTM";

            DataTable dtTime = objTrn.GetDataTable(m_WhereSt_LS);
            if (dtTime != null && dtTime.Rows.Count > 0)
            {
                cur_DTTM = dtTime.Rows[0]["CURDTTM"].ToString().Trim();
                cur_DT = dtTime.Rows[0]["CURDT"].ToString().Trim();
                cur_TM = dtTime.Rows[0]["CURTM"].ToString().Trim();
            }

            m_WhereSt_LS = "SELECT ISNULL(H3_IND,0) AS H3_IND,ISNULL(CC_IND,0) AS CC_IND,ISNULL(F2_IND,0) AS F2_IND, ISNULL(O10_IND,0) AS O10_IND FROM FO_CONT WHERE COMPANY_ID = '" + compId.Trim() + "'";
            DataTable tblc = objTrn.GetDataTable(m_WhereSt_LS);
            if (tblc != null && tblc.Rows.Count > 0)
            {
                // F2 goes to m_HFD_F, H3 to m_ARefD and CC_IND to m_CC_Ind; CC_IND decides how the
                // departure time is stamped below.
                m_HFD_F = Convert.ToInt32(tblc.Rows[0]["F2_IND"].ToString().Trim());
                m_ARefD = Convert.ToInt32(tblc.Rows[0]["H3_IND"].ToString().Trim());
                m_CC_Ind = Convert.ToInt32(tblc.Rows[0]["CC_Ind"].ToString().Trim());
            }
            m_WhereSt_LS = "SELECT ISNULL(L17_IND,0) AS L17_IND FROM FO_CONTROL WHERE COMPANY_ID = '" + compId.Trim() + "'";
            DataTable tblD = objTrn.GetDataTable(m_WhereSt_LS);
            if (tblD != null && tblD.Rows.Count > 0)
            {
                m_ACANCIN = Convert.ToInt32(tblD.Rows[0]["L17_IND"].ToString().Trim());
            }
            m_WhereSt_LS = "Select Reg_No From FO_Room Where Company_Id = '" + compId.Trim() + "' And Room_No = '" + Roomno + "'";
            DataTable dtCs = objTrn.GetDataTable(m_WhereSt_LS);
            // Rows[0] throws when the room is not in FO_Room, and the exception reaches the
            // caller's catch. An empty Reg_No gives 0, which means the room is already free.
            if (dtCs.Rows[0]["Reg_No"].ToString().Trim() != "") Counter = Convert.ToInt64(dtCs.Rows[0]["Reg_No"].ToString().Trim());
            else Counter = 0;

            if (Counter > 0)
            {

            }
            else
            {
                ErrMsg = "Room already checkedout";
                return ReturnValue = false;
            }

            if (CC_Checkout_Dt != "" && Setl_Dt != "")
            {
                // When the planned departure and the settlement date differ by any number of days,
                // a FO_G_STAY amendment is logged with the planned date as old and the new
                // checkout stamp as new.
                m_WhereSt_LS = "SELECT DATEDIFF(D, '" + CC_Checkout_Dt + "','" + Setl_Dt + "')";
                String strDif = objTrn.GetStringVal(m_WhereSt_LS);
                int lngDif = 0;
                if (strDif != "") lngDif = Convert.ToInt32(strDif);
                if (lngDif != 0)
                {

                    Hashtable Param1212 = new Hashtable();

                    Param1212.Add("Company_Id", compId.Trim());
                    Param1212.Add("A_Dt", cur_DTTM);
                    Param1212.Add("Reg_No", Counter);
                    Param1212.Add("Room_No", Roomno);
                    Param1212.Add("O_CHECK_DT", CC_Checkout_Dt);
                    if (m_CC_Ind == 0)
                    {
                        Param1212.Add("N_CHECK_DT", cur_DTTM);
                    }
                    else
                    {


                        // Acc_Dt("1") returns the account date (FO_CONTROL CUR_DT, plus one day
                        // when AUDIT_IND is 1). A positive DATEDIFF means the account date is
                        // behind the current date.
                        m_WhereSt_LS = "SELECT DATEDIFF(D, '" + Acc_Dt("1", glbalTm, compId, objTrn).Trim() + "','" + cur_DT + "')";
                        String strDifd = objTrn.GetStringVal(m_WhereSt_LS);
                        int lngDifd = 0;
                        if (strDifd != "") lngDifd = Convert.ToInt32(strDifd);

                        if ((Setl_Dt == Acc_Dt("1", glbalTm, compId, objTrn).Trim()) && lngDifd > 0)
                        {
                            Param1212.Add("N_CHECK_DT", Setl_Dt + " 23:59:59");
                        }
                        else
                        {
                            Param1212.Add("N_CHECK_DT", cur_DTTM);
                        }
                    }

                    Param1212.Add("A_REASON", "Checkout Auto Amend");
                    Param1212.Add("UPDATE_BY", m_RndSettleType);
                    Param1212.Add("UPDATE_DT", cur_DTTM);
                    m_WhereSt_LS = Util.Insert_Data("FO_G_STAY", Param1212);
                    RetValue = objTrn.ExecuteQry(m_WhereSt_LS);

                    Param1212.Clear();
                }
            }

            // Closes the stay with status 5. With CC_IND set, a settlement on an account date that
            // is behind the current date stamps departure as that date at 23:59:59 with time
            // "23:59"; otherwise the current date and hh:mi are used.
            if (m_CC_Ind == 0)
            {
                m_WhereSt_LS = "Update FO_CheckIn Set Status_Ind = 5, Departure_Dt = '" + cur_DTTM + "', Departure_Tm = '" + cur_TM + "', UPDATE_DT = '" + cur_DTTM + "', UPDATE_BY = '" + m_RndSettleType + "' Where Company_Id = '" + compId.Trim() + "' And Reg_No = " + Counter;
                RetValue1 = objTrn.ExecuteQry(m_WhereSt_LS);
            }
            else
            {
                m_WhereSt_LS = "SELECT DATEDIFF(D, '" + Acc_Dt("1", glbalTm, compId, objTrn).Trim() + "','" + cur_DT + "')";
                String strDifd = objTrn.GetStringVal(m_WhereSt_LS);
                int lngDifd = 0;
                if (strDifd != "") lngDifd = Convert.ToInt32(strDifd);

                if ((Setl_Dt == Acc_Dt("1", glbalTm, compId, objTrn).Trim()) && lngDifd > 0)
                {
                    m_WhereSt_LS = "Update FO_CheckIn Set Status_Ind = 5, Departure_Dt = '" + Setl_Dt + " 23:59:59', Departure_Tm = '23:59', UPDATE_DT = '" + cur_DTTM + "', UPDATE_BY = '" + m_RndSettleType + "' Where Company_Id = '" + compId.Trim() + "' And Reg_No = " + Counter;
                    RetValue1 = objTrn.ExecuteQry(m_WhereSt_LS);
                }
                else
                {
                    m_WhereSt_LS = "Update FO_CheckIn Set Status_Ind = 5, Departure_Dt = '" + cur_DTTM + "', Departure_Tm = '" + cur_TM + "', UPDATE_DT = '" + cur_DTTM + "', UPDATE_BY = '" + m_RndSettleType + "' Where Company_Id = '" + compId.Trim() + "' And Reg_No = " + Counter;
                    RetValue1 = objTrn.ExecuteQry(m_WhereSt_LS);
                }
            }


            // A pay-master room with L17 0 becomes vacant 'V' with no dirty marks. Any other case
            // marks the room dirty 'D' with H_Ind 1, but only rooms of category R or P; for other
            // categories this UPDATE matches no row, so their Reg_No is not cleared.
            if (IsItPayMst && m_ACANCIN == 0)
            {
                m_WhereSt_LS = "Update FO_Room Set Reg_No = NULL, Room_Status_Ind = 'V', H_Ind = null , Update_dt= '" + cur_DTTM + "', Update_By= '" + m_RndSettleType + "' , Drt_Rs = null, Drt_Ind = null, Drt_Dt=null Where Company_Id = '" + compId.Trim() + "' And Room_No = '" + Roomno + "'";
            }
            else
            {
                m_WhereSt_LS = "Update FO_Room Set Reg_No = NULL, Room_Status_Ind = 'D', H_Ind = 1 , Update_dt= '" + cur_DTTM +
                        "', Update_By= '" + m_RndSettleType + "' , Drt_Rs ='Checkout Room Dirty', Drt_Ind = null, Drt_Dt= '" + cur_DTTM +
                        "' Where Company_Id = '" + compId.Trim() + "' And Room_No = '" + Roomno + "' And (Room_Cat_Id = 'R' or Room_Cat_Id = 'P') ";
            }
            RetValue1 = objTrn.ExecuteQry(m_WhereSt_LS);


            // A room tag of type D and category V is written with reason "Checkout".
            Hashtable ht1 = new Hashtable();

            ht1.Add("Company_Id", compId.Trim());
            ht1.Add("Trn_Dt", cur_DTTM);
            ht1.Add("Room_No", Roomno);
            ht1.Add("User_Id", m_RndSettleType);
            ht1.Add("Tag_Type", "D");
            ht1.Add("Tag_Cat", "V");
            ht1.Add("REASON", "Checkout");

            m_WhereSt_LS = Util.Insert_Data("FO_RM_TAG", ht1);
            RetValue = objTrn.ExecuteQry(m_WhereSt_LS);

            // Removes room-position rows with status 'B' for this room and TRN_IND 0; "0" is
            // passed explicitly, otherwise fnRoomPosDelete would use TRN_IND 1.
            fnRoomPosDelete("B", Roomno, "0", compId, objTrn);

            //Guest History Code
            m_WhereSt_LS = " Select  Count(*) As Counts, A.Guest_Id From FO_Guest A, FO_CheckIn B Where";

            // With j1_Ind and m_CompId both "1", guest master rows are matched in company 'WS'
            // without a company join; otherwise in the billing company.
            if (j1_Ind == "1" && m_CompId.Trim() == "1") m_WhereSt_LS += " A.Company_Id = 'WS' And ";
            else m_WhereSt_LS = m_WhereSt_LS + " A.Company_Id = '" + compId.Trim() + "' And A.Company_ID = B.Company_Id And";
            // True when another guest master record has the same name as the stay's first guest
            // but a different Guest_Id.
            m_WhereSt_LS = m_WhereSt_LS + " A.Guest_NM = B.Guest1_Nm And B.REg_No = " + Counter + " And A.Guest_Id <> B.Guest_Id Group By A.Guest_ID";

            DataTable dtb = objTrn.GetDataTable(m_WhereSt_LS);
            if (dtb != null && dtb.Rows.Count > 0)
            {
                m_AMendForMultiSt = true;
            }
            else
            {
                m_AMendForMultiSt = false;
            }

            m_WhereSt_LS = "Select Guest_Id,Tariff_Occup_For,convert(varchar,Arrival_Dt,101) AS ArrDt,CONVERT(varchar,Departure_Dt,101) AS DepDt,Room_No, Payment_Mode_Id,Tariff,Pax,Guest1_Nm,Guest1_Title_Id,Add1,Add2,Add3, Place,Pin_Cd,Mobile,Country_Id,Tel,Email,Party_Id, Guest_Status_Id,Guest_Ty_Id, A3_No, Sh_Ind From FO_CHECKIN Where Company_Id='" + compId.Trim() + "' and Reg_No=" + Counter;
            DataTable dtFC = objTrn.GetDataTable(m_WhereSt_LS);
            m_WhereSt_LS = "Select Pass_No,Pass_Iss_Place,convert(varchar,Pass_Iss_Dt,101) AS Pass_Iss_Dt,convert(varchar,Pass_Exp_Dt,101) as Pass_Exp_Dt From FO_CHECKIN_DET Where Company_Id='" + compId.Trim() + "' and Reg_No=" + Counter + " And Guest_Sno = 1";
            DataTable dtFCDet = objTrn.GetDataTable(m_WhereSt_LS);
            if (dtFC != null && dtFC.Rows.Count > 0)
            {
                // The guest master is refreshed from the stay: only non-empty stay and passport
                // fields are copied, so blank values never overwrite stored ones. The UPDATE
                // targets company m_CompId when j1_Ind is "1", and compId otherwise.
                if (dtFC.Rows[0]["Guest_Id"].ToString().Trim() != "") m_GuestId = dtFC.Rows[0]["Guest_Id"].ToString().Trim();
                if (m_GuestId != "")
                {
                    m_WhereSt_LS = " Select Guest_Title_Id,Add1,Add2,Add3,Place,Pin_Cd,Mobile,Country_Id,Res_Tel, " +
                            "Email,Guest_Party_Id,Guest_Status,Guest_Ty_Id, Pass_No , Pass_Iss_Place, Pass_Iss_Dt, " +
                            "Pass_Exp_Dt From FO_GUEST Where Guest_Id='" + m_GuestId.Trim() + "'";
                    if (j1_Ind == "1" && m_CompId.Trim() == "1") m_WhereSt_LS += " AND Company_Id = 'WS' ";
                    else m_WhereSt_LS = m_WhereSt_LS + " and Company_Id='" + compId.Trim() + "'";

                    dtFG = objTrn.GetDataTable(m_WhereSt_LS);
                    if (dtFG != null && dtFG.Rows.Count > 0)
                    {
                        Hashtable ht11 = new Hashtable();

                        if (dtFC.Rows[0]["Sh_Ind"].ToString().Trim() != "") m_Sharing_Ind = Convert.ToInt32(dtFC.Rows[0]["Sh_Ind"].ToString().Trim());
                        if (dtFC.Rows[0]["Tariff_Occup_For"].ToString().Trim() != "") m_AdditionalType = Convert.ToInt32(dtFC.Rows[0]["Tariff_Occup_For"].ToString().Trim());
                        if (dtFC.Rows[0]["ArrDt"].ToString().Trim() != "") m_ArrivalDt = dtFC.Rows[0]["ArrDt"].ToString().Trim();
                        if (dtFC.Rows[0]["DepDt"].ToString().Trim() != "") m_DepartureDt = dtFC.Rows[0]["DepDt"].ToString().Trim();

                        // Nights are the day difference between arrival and departure, and 0
                        // becomes 1, so a same-day stay counts as one night.
                        m_WhereSt_LS = "SELECT DATEDIFF(D, '" + m_ArrivalDt + "','" + m_DepartureDt + "')";
                        String strDif = objTrn.GetStringVal(m_WhereSt_LS);
                        if (strDif != "") m_NightsCount = Convert.ToInt32(strDif);
                        if (m_NightsCount == 0) m_NightsCount = 1;

                        if (dtFC.Rows[0]["Room_No"].ToString().Trim() != "") m_RoomNo = dtFC.Rows[0]["Room_No"].ToString().Trim();

                        if (dtFC.Rows[0]["A3_No"].ToString().Trim() != "") m_I5_No = dtFC.Rows[0]["A3_No"].ToString().Trim();
                        if (dtFC.Rows[0]["Payment_Mode_Id"].ToString().Trim() != "") m_ModeOfPayment = dtFC.Rows[0]["Payment_Mode_Id"].ToString().Trim();
                        if (dtFC.Rows[0]["Tariff"].ToString().Trim() != "") m_AmtTariff = Convert.ToDouble(dtFC.Rows[0]["Tariff"].ToString().Trim());
                        if (dtFC.Rows[0]["Pax"].ToString().Trim() != "") m_Pax = Convert.ToInt32(dtFC.Rows[0]["Pax"].ToString().Trim());
                        if (m_AMendForMultiSt == true)
                        {
                            if (dtFC.Rows[0]["Guest1_Nm"].ToString().Trim() != "") m_GuestNm = dtFC.Rows[0]["Guest1_Nm"].ToString().Trim();
                        }
                        if (dtFC.Rows[0]["Guest1_Title_Id"].ToString().Trim() != "")
                        {
                            m_GuestTitle_Id = dtFC.Rows[0]["Guest1_Title_Id"].ToString().Trim();
                            ht11.Add("Guest_Title_Id", m_GuestTitle_Id);
                        }

                        if (dtFC.Rows[0]["Add1"].ToString().Trim() != "") ht11.Add("Add1", dtFC.Rows[0]["Add1"].ToString().Trim());
                        if (dtFC.Rows[0]["Add2"].ToString().Trim() != "") ht11.Add("Add2", dtFC.Rows[0]["Add2"].ToString().Trim());
                        if (dtFC.Rows[0]["Add3"].ToString().Trim() != "") ht11.Add("Add3", dtFC.Rows[0]["Add3"].ToString().Trim());
                        if (dtFC.Rows[0]["Place"].ToString().Trim() != "") ht11.Add("Place", dtFC.Rows[0]["Place"].ToString().Trim());
                        if (dtFC.Rows[0]["Pin_Cd"].ToString().Trim() != "") ht11.Add("Pin_Cd", dtFC.Rows[0]["Pin_Cd"].ToString().Trim());
                        if (dtFC.Rows[0]["Mobile"].ToString().Trim() != "") ht11.Add("Mobile", dtFC.Rows[0]["Mobile"].ToString().Trim());
                        if (dtFC.Rows[0]["Country_Id"].ToString().Trim() != "") ht11.Add("Country_Id", dtFC.Rows[0]["Country_Id"].ToString().Trim());
                        if (dtFC.Rows[0]["Tel"].ToString().Trim() != "") ht11.Add("Res_Tel", dtFC.Rows[0]["Tel"].ToString().Trim());
                        if (dtFC.Rows[0]["Email"].ToString().Trim() != "") ht11.Add("Email", dtFC.Rows[0]["Email"].ToString().Trim());
                        if (dtFC.Rows[0]["Party_Id"].ToString().Trim() != "") ht11.Add("Guest_Party_Id", dtFC.Rows[0]["Party_Id"].ToString().Trim());
                        if (dtFC.Rows[0]["Guest_Status_Id"].ToString().Trim() != "")
                        {
                            m_Guest_Status_Id = dtFC.Rows[0]["Guest_Status_Id"].ToString().Trim();
                            ht11.Add("Guest_Status", dtFC.Rows[0]["Guest_Status_Id"].ToString().Trim());
                        }
                        if (dtFC.Rows[0]["Guest_Ty_Id"].ToString().Trim() != "") ht11.Add("Guest_Ty_Id", dtFC.Rows[0]["Guest_Ty_Id"].ToString().Trim());
                        if (dtFCDet != null && dtFCDet.Rows.Count > 0)
                        {
                            if (dtFCDet.Rows[0]["Pass_No"].ToString().Trim() != "") ht11.Add("Pass_No", dtFCDet.Rows[0]["Pass_No"].ToString().Trim());
                            if (dtFCDet.Rows[0]["Pass_Iss_Place"].ToString().Trim() != "") ht11.Add("Pass_Iss_Place", dtFCDet.Rows[0]["Pass_Iss_Place"].ToString().Trim());
                            if (dtFCDet.Rows[0]["Pass_Iss_Dt"].ToString().Trim() != "") ht11.Add("Pass_Iss_Dt", dtFCDet.Rows[0]["Pass_Iss_Dt"].ToString().Trim());
                            if (dtFCDet.Rows[0]["Pass_Exp_Dt"].ToString().Trim() != "") ht11.Add("Pass_Exp_Dt", dtFCDet.Rows[0]["Pass_Exp_Dt"].ToString().Trim());
                        }

                        if (j1_Ind == "1")
                        {
                            m_WhereSt_LS = Util.Update_Data("FO_GUEST", ht11, "Company_Id ='" + m_CompId.Trim() + "' and Guest_Id = '" + m_GuestId + "'");
                        }
                        else
                        {
                            m_WhereSt_LS = Util.Update_Data("FO_GUEST", ht11, "Company_Id ='" + compId.Trim() + "' and Guest_Id = '" + m_GuestId + "'");
                        }
                        RetValue1 = objTrn.ExecuteQry(m_WhereSt_LS);
                        ht11.Clear();
                    }
                }
            }

            // History is recorded for ordinary rooms, and for pay-master rooms only when A3_No is
            // set. TotalBillAmt sums every bill of the stay not at status 9.
            if (!IsItPayMst || (IsItPayMst && m_I5_No != ""))
            {
                m_WhereSt_LS = "Select Sum(Bill_Amt) As Bill_Amt From FC_Bill Where Company_Id = '" + compId.Trim() +
                        "' and  Reg_No = " + Counter + " And Bill_Status_Ind <> 9 ";
                DataTable dtb1 = objTrn.GetDataTable(m_WhereSt_LS);
                if (dtb1 != null && dtb1.Rows.Count > 0)
                {
                    if (dtb1.Rows[0]["Bill_Amt"].ToString().Trim() != "")
                        TotalBillAmt = Convert.ToDouble(dtb1.Rows[0]["Bill_Amt"].ToString().Trim());
                }

                // Runs only when the guest master row was found. The stay's visit rows are deleted
                // and one row per distinct guest in FO_CHECKIN_DET is inserted. Dates come from
                // that guest's detail row, or from the stay when the guest has none; no dates are
                // written when the detail query returned no rows.
                if (dtFG != null && dtFG.Rows.Count > 0)
                {
                    m_WhereSt_LS = " Delete From FO_GUEST_VISITS Where Company_Id = '" + compId.Trim() + "' And Reg_No = " +
                                Counter;
                    RetValue2 = objTrn.ExecuteQry(m_WhereSt_LS);

                    m_WhereSt_LS = "Select Distinct Guest_Id from FO_CHECKIN_DET Where Company_Id ='" + compId.Trim() +
                                "' and Reg_No =" + Counter;
                    DataTable dtall = objTrn.GetDataTable(m_WhereSt_LS);

                    m_WhereSt_LS = "Select Distinct Guest_Id, convert(varchar,Ar_D,101) + ' ' + convert(varchar,Ar_D,108)" +
                                " As Ar_D, convert(varchar,Dp_D,101) + ' ' + convert(varchar,Dp_D,108) As Dp_D from FO_CHECKIN_DET Where " +
                                "Company_Id ='" + compId.Trim() + "' and Reg_No =" + Counter;

                    DataTable dtalldate = objTrn.GetDataTable(m_WhereSt_LS);

                    if (dtall != null && dtall.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtall.Rows.Count; i++)
                        {
                            Hashtable ht12 = new Hashtable();

                            ht12.Add("Company_Id", compId.Trim());
                            ht12.Add("Guest_Id", dtall.Rows[i]["Guest_Id"].ToString().Trim());

                            if (dtalldate != null && dtalldate.Rows.Count > 0)
                            {
                                DataRow[] foundd_Rows = dtalldate.Select("Guest_Id = '" + dtall.Rows[i]["Guest_Id"].ToString().Trim() + "'");
                                if (foundd_Rows.Length > 0)
                                {
                                    ht12.Add("Check_In_Dt", foundd_Rows[0]["Ar_D"].ToString().Trim());
                                    ht12.Add("Check_Out_Dt", foundd_Rows[0]["Dp_D"].ToString().Trim());
                                }
                                else
                                {
                                    ht12.Add("Check_In_Dt", m_ArrivalDt);
                                    ht12.Add("Check_Out_Dt", m_DepartureDt);
                                }
                            }

                            // Values are clamped to what the visit columns take: nights above 999
                            // become 999 and below -999 become 1, the registration is capped at
                            // 999999, the room number is cut to 5 characters (A3_No for pay-master
                            // rooms), the mode to 2, occupancy above 9 becomes 1, and Pax above
                            // 999 becomes 1. Example: room "10234A" is stored as "10234".
                            if (m_NightsCount > 999) m_NightsCount = 999;
                            if (m_NightsCount < -999) m_NightsCount = 1;

                            ht12.Add("No_Of_Nights", m_NightsCount);
                            // This caps Counter itself, so the capped value is also what
                            // prcCloseAllOpenCommunicatorMsgs receives below.
                            if (Counter > 999999) Counter = 999999;
                            ht12.Add("Reg_No", Counter);
                            if (IsItPayMst && m_I5_No != "")
                            {
                                if (m_I5_No.Length < 5) ht12.Add("Room_No", m_I5_No);
                                else ht12.Add("Room_No", m_I5_No.Substring(0, 5));
                            }
                            else
                            {
                                if (m_RoomNo.Length < 5) ht12.Add("Room_No", m_RoomNo);
                                else ht12.Add("Room_No", m_RoomNo.Substring(0, 5));
                            }

                            if (m_ModeOfPayment.Length < 2) ht12.Add("Mode_Settle_Id", m_ModeOfPayment);
                            else ht12.Add("Mode_Settle_Id", m_ModeOfPayment.Substring(0, 2));

                            ht12.Add("Tariff_Amt", m_AmtTariff);
                            ht12.Add("Bill_Amt", TotalBillAmt);
                            if (m_AdditionalType > 9) m_AdditionalType = 1;
                            ht12.Add("Tariff_Occup_For", m_AdditionalType);

                            if (m_Pax > 999) m_Pax = 1;
                            ht12.Add("Pax", m_Pax);
                            // Guests other than the primary are flagged AC_IND 1 with tariff and
                            // bill amount 0, so the stay's money is recorded only once. Each key
                            // is removed before it is added again because Hashtable.Add throws on
                            // an existing key.
                            if (dtall.Rows[i]["Guest_Id"].ToString().Trim() != m_GuestId)
                            {
                                ht12.Add("AC_IND", 1);
                                if (ht12.Contains("Tariff_Amt")) ht12.Remove("Tariff_Amt");
                                ht12.Add("Tariff_Amt", 0);
                                if (ht12.Contains("Bill_Amt")) ht12.Remove("Bill_Amt");
                                ht12.Add("Bill_Amt", 0);
                            }
                            m_WhereSt_LS = Util.Insert_Data("FO_GUEST_VISITS", ht12);
                            RetValue = objTrn.ExecuteQry(m_WhereSt_LS);
                            ht12.Clear();
                        }
                    }
                }
                prcCloseAllOpenCommunicatorMsgs(Counter, cur_DTTM, objTrn, compId);
            }

            ReturnValue = true;
            return ReturnValue;
        }

        /// <summary>
        /// Runs only when MST_INST_CONT has Mail_Appl_Ind "2"; an empty table also lets it run.
        /// Each open message (m_ty '2', S_Ind 1) linked to the registration is copied to AAFO0M0079
        /// with S_ind 5 and a closing note, and the originals are then deleted. Blank updater and
        /// update date are filled with "ADM" and the current time.
        /// </summary>
        private void prcCloseAllOpenCommunicatorMsgs(long pRegNo, string CurDtTm, DBConTrn objTrn, string compId)
        {
            string strSqlQuery = "";
            string strUpdateV = "", strResultV = "";
            string userid = "ADM";

            strSqlQuery = "Select Mail_Appl_Ind From MST_INST_CONT";
            DataTable dt_inst = objTrn.GetDataTable(strSqlQuery);
            if (dt_inst != null && dt_inst.Rows.Count > 0)
            {
                if (dt_inst.Rows[0]["Mail_Appl_Ind"].ToString().Trim() != "2") return;
            }

            // The date columns are rebuilt as "mm/dd/yyyy hh:mi:ss" text so they can be written
            // back as text in the insert.
            strSqlQuery = "SELECT CONVERT(varchar,C_DT,101) + ' ' + CONVERT(varchar,C_DT,108) AS CR_DT," +
                            "CONVERT(varchar,U_DT,101) + ' ' + CONVERT(varchar,U_DT,108) AS UPD_DT,CONVERT(varchar,DU_DT,101) AS DUDT,* " +
                            "FROM AAFO0M0077 WHERE COMPANY_ID='" + compId.Trim() + "' And m_Lk =" + pRegNo + " And m_ty = '2' And S_Ind = 1";

            DataTable dtBE = objTrn.GetDataTable(strSqlQuery);
            if (dtBE != null && dtBE.Rows.Count > 0)
            {
                for (int i = 0; i < dtBE.Rows.Count; i++)
                {
                    Hashtable pValues = new Hashtable();

                    pValues.Add("company_id", compId.Trim());
                    pValues.Add("m_sno", dtBE.Rows[i]["m_sno"].ToString().Trim());
                    pValues.Add("s_n", dtBE.Rows[i]["s_n"].ToString().Trim());
                    pValues.Add("a_no", dtBE.Rows[i]["a_no"].ToString().Trim());
                    pValues.Add("f_d_id", dtBE.Rows[i]["f_d_id"].ToString().Trim());
                    pValues.Add("c_dt", dtBE.Rows[i]["CR_DT"].ToString().Trim());
                    pValues.Add("c_by", dtBE.Rows[i]["c_by"].ToString().Trim());
                    if (dtBE.Rows[i]["u_by"].ToString().Trim() != "") pValues.Add("u_by", dtBE.Rows[i]["u_by"].ToString().Trim());
                    else pValues.Add("u_by", userid);
                    if (dtBE.Rows[i]["UPD_DT"].ToString().Trim() != "") pValues.Add("u_dt", dtBE.Rows[i]["UPD_DT"].ToString().Trim());
                    else pValues.Add("u_dt", CurDtTm);
                    pValues.Add("m_s", dtBE.Rows[i]["m_s"].ToString().Trim());
                    pValues.Add("m_ty", dtBE.Rows[i]["m_ty"].ToString().Trim());
                    pValues.Add("m_lk", dtBE.Rows[i]["m_lk"].ToString().Trim());
                    pValues.Add("t_d_id", dtBE.Rows[i]["t_d_id"].ToString().Trim());
                    pValues.Add("du_dt", dtBE.Rows[i]["DUDT"].ToString().Trim());
                    pValues.Add("c_n", "Auto Closed at Guest Checkout.");
                    pValues.Add("S_ind", 5);

                    strSqlQuery = Util.Insert_Data("AAFO0M0079", pValues);
                    strUpdateV = objTrn.ExecuteQry(strSqlQuery);
                    pValues.Clear();
                }
            }
            strSqlQuery = "delete FROM AAFO0M0077 WHERE COMPANY_ID='" + compId.Trim() + "' And m_Lk =" + pRegNo + " And m_ty = '2' And S_Ind = 1";
            strResultV = objTrn.ExecuteQry(strSqlQuery);
        }

        /// <summary>
        /// True only when FO_ROOM holds this room under category 'P' for the company.
        /// </summary>
        private bool fnIsItPayMst(string pRoomNo, string compId, DBConTrn objTrn)
        {
            bool ReturnValue = false;
            string strSqlQry = "";

            strSqlQry = "Select Room_No from FO_ROOM Where Company_Id = '" + compId.Trim() +
                    "' and Room_Cat_Id = 'P' and Room_No='" + pRoomNo + "'";
            DataTable dtb = objTrn.GetDataTable(strSqlQry);
            if (dtb != null && dtb.Rows.Count > 0)
            {
                ReturnValue = true;
            }

            return ReturnValue;
        }
        /// <summary>
        /// With RetStr non-empty, returns the account date: CURDTPLUSONE (CUR_DT plus one day) when
        /// AUDIT_IND is "1", else CUR_DT, both as dd/mm/yyyy, reformatted through wsInit.csDate.
        /// When FO_CONTROL has several rows the last one wins. An empty RetStr selects the XML
        /// result built from the other sections. Any exception is swallowed by the empty catch, so
        /// callers asking for the date still get the value computed in the first loop, or "" if
        /// none was.
        /// </summary>
        public string Acc_Dt(string RetStr, string glbalTm, string compId, DBConTrn objCon)
        {
            string strAccDt = "";
            XmlDocument doc = new XmlDocument();

            XmlDocument objResultDoc = new XmlDocument();
            XmlElement root = null; ;
            XmlElement TCDetElt = null;


            XmlDocument objXmlDocErr = new XmlDocument();
            XmlElement objXmlElemErr = null;
            XmlElement objXmlRstElem = null;

            XmlElement objXmlGlbUsrElem = null;
            XmlElement objXmlGlbTrnDtElem = null;
            XmlElement objXmlLogDetElem = null;

            XmlDocument objXmlGlbUsrDoc = new XmlDocument();

            XmlElement objXmlChldElem = null;
            XmlElement objXmlChldElem2 = null;

            try
            {
                string strSqlQry = string.Empty;
                if (glbalTm.Trim() == "")
                {
                    strSqlQry = " SELECT CONVERT(VARCHAR,GETDATE(),103) AS SER_DT, convert(varchar,CUR_DT,103) as CUR_DT,CONVERT(VARCHAR(10), DATEADD(DAY,1,convert(varchar,CUR_DT,101)),103) AS CURDTPLUSONE, AUDIT_IND, CASE WHEN CAST(CONVERT(VARCHAR(10),GETDATE(),101) AS DATETIME) > CAST(CONVERT(VARCHAR(10),CUR_DT,101) AS DATETIME) THEN 1 ELSE 0 END AS SHOWTGL, CONVERT(VARCHAR(10), DATEADD(DAY,1,CUR_DT),103) AS ADDDT, CONVERT(VARCHAR(10), DATEADD(DAY,-1,CUR_DT),103) AS SUBDT, ISNULL(ACCOUNT_DT_IND,0) AS ACCOUNT_DT_IND,NA_POS_POST_IND,NA_FACL_POST_IND,G12_IND,F12_IND,NA_LEIS_POST_IND, ISNULL(EXT_CHRG_EDIT_IND,0) AS EXT_CHRG_EDIT_IND,Z6_IND,A8_ID,D12_IND FROM  FO_CONTROL Where COMPANY_ID = '" + compId.Trim() + "'";
                }
                else
                {
                    strSqlQry = " SELECT (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')) ,103)) AS SER_DT, convert(varchar,CUR_DT,103) as CUR_DT,CONVERT(VARCHAR(10), DATEADD(DAY,1,convert(varchar,CUR_DT,101)),103) AS CURDTPLUSONE, AUDIT_IND,  CASE WHEN CAST(CONVERT(VARCHAR(10),SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + glbalTm.Trim() + "'),101) AS DATETIME) > CAST(CONVERT(VARCHAR(10),CUR_DT,101) AS DATETIME) THEN 1 ELSE 0 END AS SHOWTGL, CONVERT(VARCHAR(10), DATEADD(DAY,1,CUR_DT),103) AS ADDDT, CONVERT(VARCHAR(10), DATEADD(DAY,-1,CUR_DT),103) AS SUBDT,  ISNULL(ACCOUNT_DT_IND,0) AS ACCOUNT_DT_IND,NA_POS_POST_IND,NA_FACL_POST_IND,G12_IND,F12_IND,NA_LEIS_POST_IND,ISNULL(EXT_CHRG_EDIT_IND,0) AS EXT_CHRG_EDIT_IND  ,Z6_IND,A8_ID,D12_IND FROM FO_CONTROL  Where COMPANY_ID = '" + compId.Trim() + "'";
                }

                DataTable tdtAc = objCon.GetDataTable(strSqlQry);
                if (tdtAc != null && tdtAc.Rows.Count > 0)
                {
                    for (int i = 0; i < tdtAc.Rows.Count; i++)
                    {
                        if (RetStr == "")
                        {
                            TCDetElt = objResultDoc.CreateElement("ACCDTDETAILS");
                            root.AppendChild(TCDetElt);
                        }

                        if (tdtAc.Rows[i]["AUDIT_IND"].ToString().Trim() == "1")
                        {
                            // AUDIT_IND "1" moves the account date one day past CUR_DT.
                            strAccDt = wsInit.csDate.wFormatDate((tdtAc.Rows[i]["CURDTPLUSONE"].ToString().Trim()), wsInit.csDate.wDateFormat.EDMY4Slash, true);
                        }
                        else
                        {
                            strAccDt = wsInit.csDate.wFormatDate((tdtAc.Rows[i]["CUR_DT"].ToString().Trim()), wsInit.csDate.wDateFormat.EDMY4Slash, true);
                        }

                        if (RetStr == "")
                        {
                            for (int j = 0; j < tdtAc.Columns.Count; j++)
                            {
                                objXmlChldElem = null;
                                objXmlChldElem = objResultDoc.CreateElement(tdtAc.Columns[j].ToString().Trim());

                                objXmlChldElem.InnerText = tdtAc.Rows[i][j].ToString().Trim();
                                TCDetElt.AppendChild(objXmlChldElem);
                            }
                        }
                    }
                }

                strSqlQry = "SELECT BASE_CURRENCY_ID,ISNULL(IN_GST_IND,0) AS IN_GST_IND,ISNULL(K_TAX,0) AS K_TAX,ISNULL(M_TAX,0) AS M_TAX FROM MST_COMPANY WHERE  COMPANY_ID='" + compId.Trim() + "'";
                DataTable tdtBC = objCon.GetDataTable(strSqlQry);
                string Cur_Ctrl = "";
                if (tdtBC != null && tdtBC.Rows.Count > 0)
                {
                    for (int i = 0; i < tdtBC.Rows.Count; i++)
                    {
                        TCDetElt = objResultDoc.CreateElement("BASE_CURRENCY");
                        root.AppendChild(TCDetElt);
                        for (int j = 0; j < tdtBC.Columns.Count; j++)
                        {
                            objXmlChldElem = null;
                            objXmlChldElem = objResultDoc.CreateElement(tdtBC.Columns[j].ToString().Trim());
                            objXmlChldElem.InnerText = tdtBC.Rows[i][j].ToString().Trim();
                            TCDetElt.AppendChild(objXmlChldElem);
                        }
                    }
                }

                strSqlQry = "SELECT ISNULL(H3_IND,0) AS H3_IND,ISNULL(K10_IND,0) AS 'K10_IND',ISNULL(E1_IND,0) AS E1_IND,A15_IND,NN_IND FROM FO_CONT WHERE COMPANY_ID='" + compId.Trim() + "'";
                DataTable tdtFC = objCon.GetDataTable(strSqlQry);
                if (tdtFC != null && tdtFC.Rows.Count > 0)
                {
                    for (int i = 0; i < tdtFC.Rows.Count; i++)
                    {
                        TCDetElt = objResultDoc.CreateElement("FOCONT");
                        root.AppendChild(TCDetElt);
                        for (int j = 0; j < tdtFC.Columns.Count; j++)
                        {
                            objXmlChldElem = null;
                            objXmlChldElem = objResultDoc.CreateElement(tdtFC.Columns[j].ToString().Trim());
                            objXmlChldElem.InnerText = tdtFC.Rows[i][j].ToString().Trim();
                            TCDetElt.AppendChild(objXmlChldElem);
                        }
                    }
                }

                strSqlQry = "SELECT BILL_TYPE,BILL_TYPE_NM,DEF_IND FROM FC_RB_TYPE WHERE COMPANY_ID = '" + compId + "'";
                DataTable tdtRB = objCon.GetDataTable(strSqlQry);
                for (int i = 0; i < tdtRB.Rows.Count; i++)
                {
                    TCDetElt = objResultDoc.CreateElement("DEFBILLTYPE");
                    root.AppendChild(TCDetElt);
                    for (int j = 0; j < tdtRB.Columns.Count; j++)
                    {
                        objXmlChldElem = null;
                        objXmlChldElem = objResultDoc.CreateElement(tdtRB.Columns[j].ToString().Trim());
                        objXmlChldElem.InnerText = tdtRB.Rows[i][j].ToString().Trim();
                        TCDetElt.AppendChild(objXmlChldElem);
                    }
                }

                strSqlQry = "SELECT * FROM MST_CURRENCY WHERE CURRENCY_ID = '" + Cur_Ctrl + "'";
                DataTable dtCur = objCon.GetDataTable(strSqlQry);
                if (dtCur.Rows.Count != 0)
                {
                    for (int i = 0; i < dtCur.Rows.Count; i++)
                    {
                        TCDetElt = objResultDoc.CreateElement("MSTCURRENCY");
                        root.AppendChild(TCDetElt);
                        for (int j = 0; j < dtCur.Columns.Count; j++)
                        {
                            objXmlChldElem = null;
                            objXmlChldElem = objResultDoc.CreateElement(dtCur.Columns[j].ToString().Trim());
                            objXmlChldElem.InnerText = dtCur.Rows[i][j].ToString().Trim();
                            TCDetElt.AppendChild(objXmlChldElem);
                        }
                    }
                }
            }
            catch (Exception)
            { }
            if (RetStr == "") return objResultDoc.InnerXml.ToString().Trim();
            else return strAccDt;
        }




        /// <summary>
        /// Moves a linked room's net balance on the parent bill into the parent registration. It
        /// nets the linked registration's rows carrying this Bill_No and addressed to the parent.
        /// It then writes an FC_GUEST_CHR transfer record and two FC_ROOM_TRN rows: an
        /// opposite-sign row on the linked room and a same-sign row on the parent. A zero net
        /// returns true with nothing written. A parent with no FO_CHECKIN row, or a source room not
        /// occupied ('O'), returns false.
        /// </summary>
        private bool fnCreateDrCrTrnsfForLinkRoom(string C_Fr_RoomNo, long C_BILL_NO, long C_RegNo, string C_Account_Dt, string glbalTm, string compId, DBConTrn objTrn)
        {
            bool retValue = false;
            try
            {
                bool IsRndOff = false;
                bool IsVoucher = false;
                string mRoomNo = "";
                string mRevenueId = "";
                string mRevenueName = "";
                string strSqlQry = "";
                long mLinkRegNo = 0;
                long mSno = 0;
                long mTrnSNo = 0;
                long mBillNo = 0;
                double C_I = 0;
                double creditTotal = 0;
                double DebitTotal = 0;
                double mAmt = 0;

                int RoomTrnType = 0;
                string m_Cur_dt = "";
                string strCmd = "";
                string strResult = "";
                string strResult1 = "";
                string m_strSession = "ADM";


                // The current time comes from the server, shifted by glbalTm when one is given,
                // and is read together with user ADM's C_I; with no ADM row both stay empty or 0.
                strSqlQry = "SELECT ISNULL(C_I,0) AS C_I,";
                if (glbalTm.Trim() == "") strSqlQry += " CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),108) AS CUDDTTM";
                else
                    strSqlQry = strSqlQry + " (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + glbalTm.Trim() + "')) ,108),8)  AS CUDDTTM";

                strSqlQry = strSqlQry + " FROM MST_USER WHERE COMPANY_ID = '" + compId + "' AND USER_ID ='" + m_strSession + "'";

                DataTable dt = objTrn.GetDataTable(strSqlQry);
                if (dt != null && dt.Rows.Count > 0)
                {
                    m_Cur_dt = dt.Rows[0]["CUDDTTM"].ToString().Trim();
                    C_I = Convert.ToDouble(dt.Rows[0]["C_I"].ToString().Trim());
                }

                // fnIsBillGenerate reads the company's 'X' counter row; when it is true the
                // transfer also gets a voucher number.
                IsVoucher = fnIsBillGenerate("T", true, compId, objTrn);
                IsRndOff = true;

                strCmd = "Select Room_No from FO_CHECKIN Where Company_Id = '" + compId.Trim() + "' and  Reg_No = " + C_RegNo;

                DataTable dt1 = objTrn.GetDataTable(strCmd);
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    mRoomNo = dt1.Rows[0]["Room_No"].ToString().Trim();
                }
                else
                {
                    IsRndOff = false; return retValue = IsRndOff;
                }
                // mLinkRegNo is the registration currently occupying the source room, which may
                // differ from the one recorded on the link.
                strSqlQry = "Select Reg_No from Fo_Room Where Company_Id = '" + compId.Trim() + "' and Room_No = '" + C_Fr_RoomNo.Trim() + "' and Room_Status_Ind = 'O'";
                DataTable dtFORoom = objTrn.GetDataTable(strSqlQry);
                if (dtFORoom != null && dtFORoom.Rows.Count > 0)
                {
                    if (dtFORoom.Rows[0]["Reg_No"].ToString().Trim() != "") mLinkRegNo = Convert.ToInt64(dtFORoom.Rows[0]["Reg_No"].ToString().Trim());
                }
                else
                {
                    IsRndOff = false; return retValue = IsRndOff;
                }


                strSqlQry = "Select DrCr_Ind,Sum(Amt) as SumAmt from FC_ROOM_TRN Where Company_Id = '" + compId.Trim() + "'" +
                            " and Bill_No = " + C_BILL_NO + " And Trnsf_To_Reg_No = " + C_RegNo + " And Reg_No = " + mLinkRegNo + " Group By DrCr_Ind";
                DataTable dt1_TRNS = objTrn.GetDataTable(strSqlQry);

                if (dt1_TRNS != null && dt1_TRNS.Rows.Count > 0)
                {
                    for (int iTrns = 0; iTrns < dt1_TRNS.Rows.Count; iTrns++)
                    {
                        if (dt1_TRNS.Rows[iTrns]["DrCr_Ind"].ToString().Trim() != "")
                        {
                            if (dt1_TRNS.Rows[iTrns]["DrCr_Ind"].ToString().Trim() == "1")
                            {
                                if (dt1_TRNS.Rows[iTrns]["SumAmt"].ToString().Trim() != "")
                                    DebitTotal = Convert.ToDouble(dt1_TRNS.Rows[iTrns]["SumAmt"].ToString().Trim());
                                else
                                    DebitTotal = 0;
                            }
                            else if (dt1_TRNS.Rows[iTrns]["DrCr_Ind"].ToString().Trim() == "2")
                            {
                                if (dt1_TRNS.Rows[iTrns]["SumAmt"].ToString().Trim() != "")
                                    creditTotal = Convert.ToDouble(dt1_TRNS.Rows[iTrns]["SumAmt"].ToString().Trim());
                                else
                                    creditTotal = 0;
                            }
                        }
                    }
                }

                // Example: linked debits 700 and credits 200 give 500 as a debit transfer (type
                // 1). Debits 200 against credits 700 give -500, stored as 500 with type 2.
                mAmt = DebitTotal - creditTotal;
                if (mAmt == 0) // Nothing to Transfer
                {
                    IsRndOff = true; return retValue = IsRndOff;
                }

                if (mAmt < 0)
                {
                    mAmt = mAmt * -1;
                    RoomTrnType = 2; //Credit Amount added in Room on Linked CheckOut
                }
                else
                {
                    RoomTrnType = 1;  //Debit Amount added in Room on Linked CheckOut .
                }

                mTrnSNo = 0;
                // Both numbers derive from Trn_SNo of the 'T' row: for example, 55 gives transfer
                // number 56 and, with vouchers on, voucher number 56, written to Trn_Bill_No. With
                // no row, the transfer number is 1 and the voucher number becomes 1.
                strSqlQry = "SELECT TRN_SNO, TRN_BILL_NO FROM FC_TRN_SNO WHERE COMPANY_ID = '" + compId.Trim() + "' AND Upper(TRN_TY_ID) = 'T'";
                DataTable dtTrnSno = objTrn.GetDataTable(strSqlQry);
                if (dtTrnSno != null && dtTrnSno.Rows.Count > 0)
                {
                    if (dtTrnSno.Rows[0]["Trn_SNo"].ToString().Trim() != "") mTrnSNo = Convert.ToInt64(dtTrnSno.Rows[0]["Trn_SNo"].ToString().Trim()) + 1;
                    else mTrnSNo = 1;

                    if (IsVoucher)
                    {
                        if (dtTrnSno.Rows[0]["Trn_SNo"].ToString().Trim() != "") mBillNo = Convert.ToInt64(dtTrnSno.Rows[0]["Trn_SNo"].ToString().Trim());
                    }
                }
                else
                {
                    mTrnSNo = 1;
                }

                if (IsVoucher == true)
                {
                    mBillNo = mBillNo + 1;
                    strCmd = "Update FC_TRN_SNO Set Trn_Bill_No = " + mBillNo + " Where Company_Id = '" + compId.Trim() + "' And Upper(Trn_Ty_Id) = 'T'";
                    strResult = objTrn.ExecuteQry(strCmd);
                }

                strCmd = "UPDATE FC_TRN_SNO SET TRN_SNO = " + mTrnSNo + " WHERE COMPANY_ID = '" + compId.Trim() + "' AND Upper(TRN_TY_ID) = 'T'";

                strResult = objTrn.ExecuteQry(strCmd);
                if (RoomTrnType == 2)
                {
                    mRevenueId = "TRC";
                }
                else if (RoomTrnType == 1)
                {
                    mRevenueId = "TRD";
                }

                strSqlQry = "select REVENUE_NM FROM FC_REVENUE WHERE COMPANY_ID = '" + compId.Trim() + "' and revenue_id = '" + mRevenueId + "'";

                mRevenueName = objTrn.GetStringVal(strSqlQry);

                // The stored name describes the target, e.g. "DR Trns.ToRoom-101(123)", and is cut
                // to 30 characters.
                if (RoomTrnType == 2)
                {
                    mRevenueName = "CR Trns.ToRoom-" + mRoomNo + "(" + C_RegNo + ")";
                }
                else if (RoomTrnType == 1)
                {
                    mRevenueName = "DR Trns.ToRoom-" + mRoomNo + "(" + C_RegNo + ")";
                }

                Hashtable param3 = new Hashtable();

                param3.Add("COMPANY_ID", compId.Trim());
                param3.Add("CHR_TRN_TY_ID", "T");
                param3.Add("CHR_TRN_NO", mTrnSNo);
                param3.Add("TRN_DT", C_Account_Dt);
                if (IsVoucher)
                {
                    param3.Add("OUTLET_ID", "FO");
                    param3.Add("VOUCHER_NO", mBillNo);
                }
                param3.Add("REVENUE_ID", mRevenueId);
                if (mRevenueName.Length < 30) param3.Add("REVENUE_NM", mRevenueName);
                else param3.Add("REVENUE_NM", (mRevenueName.Substring(0, 30)));
                param3.Add("ROOM_NO", C_Fr_RoomNo);
                param3.Add("REG_NO", mLinkRegNo);
                param3.Add("NARRATION", "Transfer for Final Settlement");
                param3.Add("AMT", mAmt);
                param3.Add("TO_ROOM_NO", mRoomNo);
                param3.Add("STATUS", 1);
                param3.Add("AUDIT_IND", 0);
                param3.Add("UPDATE_BY", m_strSession);
                param3.Add("UPDATE_DT", m_Cur_dt);
                if (C_I != 0) param3.Add("C_I", C_I);

                strCmd = Util.Insert_Data("FC_GUEST_CHR", param3);
                strResult1 = objTrn.ExecuteQry(strCmd);
                param3.Clear();

                // Next serial for the linked registration: its highest SNO plus one, or 1 when it
                // has no rows.
                strCmd = "SELECT MAX(SNO) AS SNO FROM FC_ROOM_TRN WHERE COMPANY_ID = '" + compId.Trim() + "' AND REG_NO = " + mLinkRegNo;
                DataTable dt2 = objTrn.GetDataTable(strCmd);
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    if (dt2.Rows[0]["SNO"].ToString().Trim() != "")
                    {
                        mSno = Convert.ToInt64(dt2.Rows[0]["SNO"].ToString().Trim());
                        mSno = mSno + 1;
                    }
                    else
                    {
                        mSno = 1;
                    }
                }
                else
                {
                    mSno = 1;
                }

                Hashtable param31 = new Hashtable();

                param31.Add("COMPANY_ID", compId.Trim());
                param31.Add("REG_NO", mLinkRegNo);
                param31.Add("SNO", mSno);
                param31.Add("SPLIT_SNO", 0);
                param31.Add("ROOM_NO", C_Fr_RoomNo);
                param31.Add("TRN_DT", C_Account_Dt);
                param31.Add("TRN_IND", "S");
                // For a debit transfer the linked room receives a credit under TRD, and for a
                // credit transfer a debit under TRC, so its balance on this bill is cleared.
                if (RoomTrnType == 1) param31.Add("DRCR_IND", 2);
                else if (RoomTrnType == 2) param31.Add("DRCR_IND", 1);
                if (RoomTrnType == 1)
                {
                    param31.Add("REVENUE_ID", "TRD");
                    mRevenueId = "TRD";
                }
                else if (RoomTrnType == 2)
                {
                    param31.Add("REVENUE_ID", "TRC");
                    mRevenueId = "TRC";
                }

                param31.Add("Tax_Id", mRevenueId);
                if (RoomTrnType == 2)
                {
                    mRevenueName = "CR Trns.ToRoom-" + mRoomNo + "(" + C_RegNo + ")";
                }
                else if (RoomTrnType == 1)
                {
                    mRevenueName = "DR Trns.ToRoom-" + mRoomNo + "(" + C_RegNo + ")";
                }
                if (mRevenueName.Length < 30) param31.Add("REVENUE_NM", mRevenueName);
                else param31.Add("REVENUE_NM", (mRevenueName.Substring(0, 30)));

                param31.Add("AMT", mAmt);
                param31.Add("REF_TRN_TY_ID", "T");
                param31.Add("REF_BILL_NO", mTrnSNo);
                param31.Add("Bill_No", C_BILL_NO);
                param31.Add("SPLIT_BILL_SNO", 1);
                param31.Add("UPDATE_BY", m_strSession);
                param31.Add("UPDATE_DT", m_Cur_dt);

                strCmd = Util.Insert_Data("FC_ROOM_TRN", param31);
                strResult1 = objTrn.ExecuteQry(strCmd);
                param31.Clear();

                // Next serial for the parent registration, computed the same way.
                strCmd = "SELECT MAX(SNO) AS SNO FROM FC_ROOM_TRN WHERE COMPANY_ID = '" + compId.Trim() + "' AND REG_NO = " + C_RegNo;
                DataTable dt2_Max = objTrn.GetDataTable(strCmd);
                if (dt2_Max != null && dt2_Max.Rows.Count > 0)
                {
                    if (dt2_Max.Rows[0]["SNO"].ToString().Trim() != "")
                    {
                        mSno = Convert.ToInt64(dt2_Max.Rows[0]["SNO"].ToString().Trim());
                        mSno = mSno + 1;
                    }
                    else
                    {
                        mSno = 1;
                    }
                }
                else
                {
                    mSno = 1;
                }


                param31.Clear();
                param31.Add("COMPANY_ID", compId.Trim());
                param31.Add("REG_NO", C_RegNo);
                param31.Add("SNO", mSno);
                param31.Add("SPLIT_SNO", 0);
                param31.Add("ROOM_NO", mRoomNo);
                param31.Add("TRN_DT", C_Account_Dt);
                param31.Add("TRN_IND", "C");
                // The parent receives the same side as the original balance, under the opposite
                // revenue code to the linked row, with a "FromRoom" name naming the source room
                // and registration.
                if (RoomTrnType == 1) param31.Add("DRCR_IND", 1);
                else if (RoomTrnType == 2) param31.Add("DRCR_IND", 2);
                if (RoomTrnType == 1)
                {
                    param31.Add("REVENUE_ID", "TRC");
                    mRevenueId = "TRC";
                }
                else if (RoomTrnType == 2)
                {
                    param31.Add("REVENUE_ID", "TRD");
                    mRevenueId = "TRD";
                }
                param31.Add("Tax_Id", mRevenueId);
                if (RoomTrnType == 2)
                {
                    mRevenueName = "CR Trns.FromRoom-" + C_Fr_RoomNo + "(" + mLinkRegNo + ")";
                }
                else if (RoomTrnType == 1)
                {
                    mRevenueName = "DR Trns.FromRoom-" + C_Fr_RoomNo + "(" + mLinkRegNo + ")";
                }
                if (mRevenueName.Length < 30) param31.Add("REVENUE_NM", mRevenueName);
                else param31.Add("REVENUE_NM", (mRevenueName.Substring(0, 30)));
                param31.Add("AMT", mAmt);
                param31.Add("REF_TRN_TY_ID", "T");
                param31.Add("REF_BILL_NO", mTrnSNo);
                param31.Add("Bill_No", C_BILL_NO);
                param31.Add("SPLIT_BILL_SNO", 1);
                param31.Add("UPDATE_BY", m_strSession);
                param31.Add("UPDATE_DT", m_Cur_dt);
                strCmd = Util.Insert_Data("FC_ROOM_TRN", param31);
                strResult1 = objTrn.ExecuteQry(strCmd);

                // Success is judged only by the last insert returning a non-empty result.
                if (strResult1 != "") retValue = true; else retValue = false;
            }
            catch (Exception)
            {
                { retValue = false; }
            }

            return retValue;
        }

        /// <summary>
        /// True only when the company's FC_TRN_SNO row of type 'X' has Vouch_Generate_Ind "1". A
        /// missing row, an empty value, any other value or an exception gives false.
        /// </summary>
        public bool fnIsBillGenerate(String TrnTyId, bool IsTrans, string compId, DBConTrn objTrn)
        {
            bool retValue = false;
            try
            {
                string strQuery = "";

                DataTable dtDataSet = new DataTable();
                strQuery = "Select Vouch_Generate_Ind From FC_TRN_SNO Where Company_Id = '" + compId +
                          "' And Upper(Trn_Ty_Id) = 'X'";

                dtDataSet = objTrn.GetDataTable(strQuery);
                if (dtDataSet != null && dtDataSet.Rows.Count > 0)
                {
                    if (dtDataSet.Rows[0]["Vouch_Generate_Ind"].ToString().Trim() != "")
                    {
                        if (dtDataSet.Rows[0]["Vouch_Generate_Ind"].ToString().Trim() == "1")
                            retValue = true;
                    }
                }
            }
            catch (Exception)
            {
                return retValue = false;
            }
            return retValue;
        }



        /// <summary>
        /// Deletes room-position rows matching status and reserve number, compared upper-cased. An
        /// empty cTrnInd defaults to TRN_IND 1, and any other value is appended unquoted. Example:
        /// ("B", "101", "0") removes rows with status 'B', reserve "101" and TRN_IND 0. Returns
        /// true only when ExecuteQry returns "1".
        /// </summary>
        public bool fnRoomPosDelete(string cStatus, string cRoomReserveNo, string cTrnInd, string compId, DBConTrn objTrn)
        {
            bool retValue = false;
            string strResult = "";
            string strSqlQuery = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = '" + compId.Trim() +
                                "' AND UPPER(STATUS_IND) = '" + cStatus.ToUpper() +
                                "' AND UPPER(ROOM_RESERVE_NO) = '" + cRoomReserveNo.ToUpper() + "'";
            if (cTrnInd != "") strSqlQuery = strSqlQuery + " AND TRN_IND = " + cTrnInd;
            else
                strSqlQuery += " AND TRN_IND = 1";

            strResult = objTrn.ExecuteQry(strSqlQuery);
            if (strResult == "1") retValue = true; else retValue = false;
            return retValue;
        }
    }
}
