/*
 * Works out the effective tax percentage for slab-based tax structures and writes tax postings
 * into the room transaction and guest charge detail tables. Each method builds SQL text with
 * values passed through fnSqlStr and runs it through objConn. It hands on Db_Type and the SQL
 * Server and Oracle connection and command objects the caller supplies, so all the work shares the
 * caller's connections. fnGetNetTaxPerGST calls FnGetNetTaxPerNew up to three times and uses
 * fnTargetTaxValExists to choose one of its flags, while prcFoRmTrnCreate consults fnGetGSTApp
 * before it stores a target tax. Rows are inserted by turning a Hashtable of column names and
 * values into an insert statement with cDbUntility.wInsertQry.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OracleClient;
using System.Data.SqlClient;
using wsInit;
using System.Collections;

namespace WinTariffPosting
{
    public partial class clsTaxCalc
    {

        /// <summary>
        /// Runs every query and insert in this file; each call passes Db_Type and the caller's
        /// connection objects along.
        /// </summary>
        clsConn objConn = new clsConn();

        #region Functions

        /// <summary>
        /// Doubles single quotes so that a value can sit inside a '...' SQL literal, e.g. a'b
        /// becomes a''b; null is returned as null.
        /// </summary>
        private static string fnSqlStr(string sValue)
        {
            return sValue == null ? null : sValue.Replace("'", "''");
        }

        /// <summary>
        /// Returns a tax percentage for the slab structure cTiD on a tax-inclusive amount, settling
        /// on the rate that fits the base left after the tax is taken out. It reads the rate for
        /// the full amount (GTax, with OTax set by ref), backs the tax out to get a base and reads
        /// the rate again for that base. Unless the two rates agree, it checks a third time on the
        /// base taken out with the second rate. With sPassTaxId given, the result is the OTax rate
        /// of that tax; otherwise it is the GTax rate; it is -1 when the structure has no slab tax.
        /// </summary>
        private double fnGetNetTaxPerGST(String Db_Type,
            SqlConnection SqlCon, SqlCommand SqlCmd,
            OracleConnection OrlCon, OracleCommand OrlCmd,
            string cTiD,
            bool bRRTperOnly = false, bool bRRTskip = false,
            double dTariffChargeAmt = 0, string C_Chr_Trn_Ty_Id = "", long C_REG_NO = 0,
            string C_Account_Dt = "", int Tax_appl_Ind = 0, string Diplomat_Appl_Taxes = "",
            string sPassTaxId = "", bool bCallfrmSlbChk = false)
        {
            string sSql = "";

            string sTaxId = "";

            double GTax;
            double OTax = 0, TaxOTax, iGrandTaxPer, VTaxBeforeDIP;
            double dSTBase;

            double sVAL_TAX;

            long MaxRows = 0, iVal = 0;
            int iDD_Ind;

            // A DD_Ind of 1 later makes the method return the higher of the rates found for the
            // full amount and for the base.
            sSql = "Select IsNull(DD_Ind,0) As DD_Ind from FO_CONT Where Company_Id ='" + fnSqlStr(COMPANY_ID) + "'";
            iDD_Ind = Convert.ToInt32(objConn.GetStr(Db_Type, sSql, SqlCon, SqlCmd, OrlCon, OrlCmd));

            sSql = "Select ISNULL(Tax_Id,'') As TaxId from FO_TAX_STRUCTURE_SLB Where Company_Id ='" + fnSqlStr(COMPANY_ID) +
                   "' and Str_Id='" + fnSqlStr(cTiD) + "'";
            sTaxId = objConn.GetStr(Db_Type, sSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
            // No slab tax exists for this structure, so -1 tells the caller there is no rate to
            // use.
            if (sTaxId == "") return -1;


            // A passed tax id replaces the slab's own tax in every lookup below, though the -1
            // check above still needs the slab tax to exist.
            if (sPassTaxId != "") sTaxId = sPassTaxId;

            //check current tax is a portion of the previously charged base/rollover tax, 
            //if used later in this function fnGetNetTaxPer... fnTaxPortex... gives negative result,
            //hence condition forcesfuly set query to proceed for actual calculation.
            if (sPassTaxId != "")
            {
                // When the passed tax is not the source of an applicable 'VAL' target in the
                // structure, the third rate lookup below runs with bCallfrmSlbChk true.
                bCallfrmSlbChk = !fnTargetTaxValExists(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, cTiD, sPassTaxId);
            }


            GTax = FnGetNetTaxPerNew(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, cTiD, bRRTperOnly, bRRTskip, dTariffChargeAmt, C_Chr_Trn_Ty_Id,
                C_REG_NO, C_Account_Dt, ref OTax, Tax_appl_Ind, Diplomat_Appl_Taxes, sTaxId, false, false, 0);

            // Takes the tax out of the tax-inclusive charge using the first rate: 1180 at a GTax
            // of 18 gives 1180 * 100 / 118 = 1000.
            TaxOTax = (dTariffChargeAmt * 100) / (GTax + 100);

            // Keeps OTax from the full-amount lookup, because the next FnGetNetTaxPerNew calls
            // overwrite it through ref.
            VTaxBeforeDIP = OTax;

            sSql = "Select IsNull(Tax_Per,0) As Tax_Per from FO_TAX_STRUCTURE_SLB "
                + "Where Company_Id ='" + fnSqlStr(COMPANY_ID) + "' and Str_Id='" + fnSqlStr(cTiD) + "' and Tax_Id='" + fnSqlStr(sTaxId) + "'";
            DataTable dTaxesp1sTaxId = objConn.GetDT(Db_Type, sSql, SqlCon, SqlCmd, OrlCon, OrlCmd);


            if ((dTaxesp1sTaxId == null) || (dTaxesp1sTaxId.Rows.Count == 0))
            {
                // There are no slab rates for this tax, so the first lookup's rate is returned as
                // it is.
                if (sPassTaxId != "") return OTax;
                else return GTax;
            }
            else
            {
                // iVal becomes the 1-based row of the slab rate equal to OTax. It stays 0 when no
                // rate matches, and the method then goes on to the base check.
                for (int iTaxer = 0; iTaxer < dTaxesp1sTaxId.Rows.Count; iTaxer++)
                {
                    if (Convert.ToDouble(dTaxesp1sTaxId.Rows[iTaxer]["Tax_Per"].ToString().Trim()) == OTax)
                    {
                        iVal = iTaxer + 1;
                        break;
                    }
                }
                // The rate already is the first slab row's rate, so it is returned without a base
                // check.
                if (iVal == 1)
                {
                    if (sPassTaxId != "") return OTax;
                    else return GTax;
                }
            }
            MaxRows = iVal - 1;

            // This is the second lookup, on the backed-out base; OTax now holds the rate for that
            // base.
            sVAL_TAX = FnGetNetTaxPerNew(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, cTiD, bRRTperOnly, bRRTskip, TaxOTax, C_Chr_Trn_Ty_Id,
                C_REG_NO, C_Account_Dt, ref OTax, Tax_appl_Ind, Diplomat_Appl_Taxes, sTaxId, false, false, 0);

            if (iDD_Ind == 1)
            {
                if (sPassTaxId != "")
                {
                    if (VTaxBeforeDIP > OTax)
                        return VTaxBeforeDIP;
                    else
                        return OTax;
                }
                else
                {
                    // With DD_Ind 1, the higher of the full-amount and base rates is returned,
                    // e.g. 18 over 12.
                    if (GTax > sVAL_TAX)
                        return GTax;
                    else
                        return sVAL_TAX;
                }
            }
            else if (GTax == sVAL_TAX)
            {
                // Both amounts fall in the same slab, so the first rate stands.
                if (sPassTaxId != "") return OTax;
                else return GTax;
            }

            // The base is taken out again with the second rate: 1180 at 12 gives about 1053.57,
            // which is looked up a third time.
            dSTBase = (dTariffChargeAmt * 100) / (sVAL_TAX + 100);

            for (int iTaxer = 0; iTaxer < dTaxesp1sTaxId.Rows.Count; iTaxer++)
            {
                if (Convert.ToDouble(dTaxesp1sTaxId.Rows[iTaxer]["Tax_Per"].ToString().Trim()) == OTax)
                {
                    iVal = iTaxer + 1;
                    break;
                }
            }
            
            iGrandTaxPer = FnGetNetTaxPerNew(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, cTiD, bRRTperOnly, bRRTskip, dSTBase, C_Chr_Trn_Ty_Id,
                C_REG_NO, C_Account_Dt, ref OTax, Tax_appl_Ind, Diplomat_Appl_Taxes, sTaxId, bCallfrmSlbChk, false, 0);

            // When the third rate equals the second, the base-level rate holds and is returned;
            // otherwise the method falls back to the full-amount rates kept in VTaxBeforeDIP and
            // GTax.
            if (iGrandTaxPer == sVAL_TAX)
            {
                if (sPassTaxId != "") return OTax;
                else return sVAL_TAX;
            }
            else
                if (sPassTaxId != "") return VTaxBeforeDIP; else return GTax;
        }

        /// <summary>
        /// Inserts one tax posting row for a registration into the reservation, check-in or
        /// in-house room transaction table, but only for charge types G, P, R and N with a non-zero
        /// tax amount. The amount is rounded to the company's decimal limit, and the currency,
        /// target tax and exemption columns are added only when their conditions hold.
        /// </summary>
        private void prcFoRmTrnCreate(string Db_Type,
            SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd,
            string C_Chr_Trn_Ty_Id, bool bCreateForReservation, long C_REG_NO, string C_ROOM_NO,
            string C_OUTLET_ID, long C_FOLIO_NO, string C_Orig_Revenue_Id,
            string TaxId, double C_Tax_Amt, long C_Ref_Bill_No, int lShrSplitNo, double C_Temp_Amt, double TaxPer,
            string sF_Curr_Id, ref double dConvRate, string C_Account_Dt, string TargetTaxId, string Tax_appl_Ind, int bCheckIn = 0)
        {

            string sSql = "";
            string C_Revenue_Id = "";
            string C_TRN_No = "";
            string CurrDTTM = "";
            string sBase_Curre_Id = "";

            long MaxSNo = 0;
            int iDecLimit = 0;
            int iTar_Tax_Id_Fatch;

            int nRowsAffected;

            string sOffSet = string.Empty;

            clsCreateTariff objTariff = new clsCreateTariff();
            objTariff.DB_TYPE = Db_Type;
            // A non-empty offset makes the update time come from SYSDATETIMEOFFSET shifted to that
            // offset; an empty one uses the server's GETDATE().
            sOffSet = objTariff.fnGetOffSetSetting(SqlCon, SqlCmd, OrlCon, OrlCmd, Company_Id.Trim());

            //update for Last Updated Date Time
            if (sOffSet.Trim() == "")
            {
                sSql = "SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),114) AS CURDTTM, "
                     + "ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,"
                     + "ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_COMPANY WHERE COMPANY_ID = '"
                     + fnSqlStr(Company_Id.Trim()) + "'";
            }
            else
            {
                sSql = "SELECT CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnSqlStr(sOffSet.Trim()) + "')),101) + ' ' + "
                 + "LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnSqlStr(sOffSet.Trim()) + "')),114),12) AS CURDTTM, "
                 + "ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,"
                 + "ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_COMPANY WHERE COMPANY_ID = '"
                 + fnSqlStr(Company_Id.Trim()) + "'";
            }

            DataTable dCreateTrn = objConn.GetDT(Db_Type, sSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
            // Without a company row, the update time stays empty and the decimal limit stays 0, so
            // AMT is rounded to a whole amount.
            if (dCreateTrn != null && dCreateTrn.Rows.Count > 0)
            {
                CurrDTTM = dCreateTrn.Rows[0]["CURDTTM"].ToString().Trim();
                sBase_Curre_Id = dCreateTrn.Rows[0]["BASE_CURRENCY_ID"].ToString().Trim();
                iDecLimit = Convert.ToInt32(dCreateTrn.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
            }

            if ((C_Chr_Trn_Ty_Id == "G" || C_Chr_Trn_Ty_Id == "P" || C_Chr_Trn_Ty_Id == "R" || C_Chr_Trn_Ty_Id == "N") && C_Tax_Amt != 0)
            {
                // Reservation postings go to FC_ROOM_TRN_RS, check-in postings (bCheckIn 1) to
                // FC_ROOM_TRN_RS1 and all others to FC_ROOM_TRN; the insert below uses the same
                // table choice.
                if (bCreateForReservation)
                {
                    sSql = "SELECT MAX(SNO) AS MAXSNO FROM  FC_ROOM_TRN_RS WHERE COMPANY_ID = '"
                     + fnSqlStr(Company_Id.Trim()) + "' "
                     + "AND REG_NO = " + C_REG_NO + "";
                }
                else if ( bCheckIn == 1)
                {
                    sSql = "SELECT IsNull(MAX(SNO),0) AS MAXSNO FROM  FC_ROOM_TRN_RS1 WHERE COMPANY_ID = '"
                    + fnSqlStr(Company_Id.Trim()) + "' "
                    + "AND REG_NO = " + C_REG_NO + "";
                }
                else
                {
                    sSql = "SELECT IsNull(MAX(SNO),0) AS MAXSNO FROM  FC_ROOM_TRN WHERE COMPANY_ID = '"
                        + fnSqlStr(Company_Id.Trim()) + "' "
                        + "AND REG_NO = " + C_REG_NO + "";
                }

                DataTable dMaxSNo = objConn.GetDT(Db_Type, sSql, SqlCon, SqlCmd, OrlCon, OrlCmd);

                if (dMaxSNo != null && dMaxSNo.Rows.Count > 0)
                {
                    // MAX over no rows gives NULL, which reads as empty text here (the reservation
                    // query has no IsNull), so MaxSNo stays 0 and the first row gets SNO 1.
                    if (dMaxSNo.Rows[0]["MAXSNO"].ToString().Trim() != "")
                        MaxSNo = Convert.ToInt64(dMaxSNo.Rows[0]["MAXSNO"].ToString().Trim());
                }
                else
                {
                    MaxSNo = 0;
                }


                Hashtable htRoomTrn = new Hashtable();


                htRoomTrn.Add("COMPANY_ID", Company_Id.Trim());
                htRoomTrn.Add("REG_NO", C_REG_NO);
                // The new row takes the next serial number after the registration's highest, e.g.
                // 7 after 6.
                htRoomTrn.Add("SNO", MaxSNo + 1);
                htRoomTrn.Add("SPLIT_SNO", 0);
                htRoomTrn.Add("ROOM_NO", C_ROOM_NO);
                htRoomTrn.Add("TRN_IND", "C");
                htRoomTrn.Add("TRN_DT", C_Account_Dt);
                htRoomTrn.Add("OUTLET_ID", C_OUTLET_ID);
                if (C_FOLIO_NO != 0)
                    htRoomTrn.Add("FOLIO_NO", C_FOLIO_NO);
                // TAX_ID holds C_Orig_Revenue_Id while T_ID holds the tax itself; T_ID is left out
                // for check-in postings.
                htRoomTrn.Add("TAX_ID", C_Orig_Revenue_Id);
                if (bCheckIn == 0)
                    htRoomTrn.Add("T_ID", TaxId);

                sSql = "SELECT ISNULL(REVENUE_ID,'') AS REVENUE_ID FROM FO_TAX WHERE COMPANY_ID = '"
                 + fnSqlStr(Company_Id.Trim()) + "' AND TAX_ID = '" + fnSqlStr(TaxId) + "'";
                C_Revenue_Id = objConn.GetStr(Db_Type, sSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                // REVENUE_ID and REVENUE_NM are added only when they are found; the name lookup
                // still runs, with an empty id, when the tax has no revenue id.
                if (C_Revenue_Id != "" && C_Revenue_Id != null)
                {
                    htRoomTrn.Add("REVENUE_ID", C_Revenue_Id);
                }
                sSql = "SELECT REVENUE_NM FROM FC_REVENUE WHERE COMPANY_ID = '"
                 + fnSqlStr(Company_Id.Trim()) + "' AND REVENUE_ID = '" + fnSqlStr(C_Revenue_Id) + "'";
                string C_REVENUE_NM = objConn.GetStr(Db_Type, sSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                if (C_REVENUE_NM != "")
                {
                    htRoomTrn.Add("REVENUE_NM", C_REVENUE_NM);
                }
                htRoomTrn.Add("DRCR_IND", 1);

                // AMT is rounded to the company's decimal limit, e.g. 12.3456 with a limit of 2
                // stores 12.35; T_A and T_P store C_Temp_Amt and TaxPer as they were passed.
                htRoomTrn.Add("AMT", Math.Round(C_Tax_Amt, iDecLimit));
                htRoomTrn.Add("REF_TRN_TY_ID", C_Chr_Trn_Ty_Id);
                htRoomTrn.Add("REF_BILL_NO", C_Ref_Bill_No);
                htRoomTrn.Add("SPLIT_BILL_SNO", lShrSplitNo);
                htRoomTrn.Add("UPDATE_BY", UserID);
                htRoomTrn.Add("UPDATE_DT", CurrDTTM);
                htRoomTrn.Add("T_A", C_Temp_Amt);
                htRoomTrn.Add("T_P", TaxPer);

                if (!bCreateForReservation)
                {
                    iTar_Tax_Id_Fatch = 0;
                    // A target tax is stored only outside reservations and only when its
                    // gst_app_ind is 1.
                    if (TargetTaxId != "")
                        iTar_Tax_Id_Fatch = fnGetGSTApp(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, TargetTaxId);
                    if (iTar_Tax_Id_Fatch == 1)
                        htRoomTrn.Add("Tar_Tax_Id", TargetTaxId);
                }

                // The foreign currency columns are filled only when the folio currency is set,
                // differs from the base currency and has a non-zero rate, which also keeps the
                // division from dividing by zero; e.g. 1180 at a rate of 80 gives a Forn_Amt of
                // 14.75.
                if ((sF_Curr_Id != sBase_Curre_Id && sF_Curr_Id != "") && dConvRate != 0)
                {
                    htRoomTrn.Add("Currency_Id", sF_Curr_Id);
                    htRoomTrn.Add("Conv_Rate", dConvRate);
                    htRoomTrn.Add("Forn_Amt", Math.Round(C_Tax_Amt, iDecLimit) / dConvRate);
                }

                // A Tax_appl_Ind of "1" marks the row with exemption type 2.
                if (Tax_appl_Ind == "1")
                {
                    htRoomTrn.Add("TAX_EXMP_TY", 2);
                }


                if (bCreateForReservation)
                    C_TRN_No = cDbUntility.wInsertQry("FC_ROOM_TRN_RS", htRoomTrn);
                else
                {
                    if (bCheckIn == 1)
                        C_TRN_No = cDbUntility.wInsertQry("FC_ROOM_TRN_RS1", htRoomTrn);
                    else
                        C_TRN_No = cDbUntility.wInsertQry("FC_ROOM_TRN", htRoomTrn);
                }

                // The statement text built by wInsertQry is executed here on the caller's
                // connection.
                nRowsAffected = objConn.InsUpdDel(Db_Type, C_TRN_No, SqlCon, SqlCmd, OrlCon, OrlCmd);
            }
        }

        /// <summary>
        /// Writes one FC_GUEST_CHR_DET row for a tax on a charge of type M or G, only outside
        /// reservations and check-in and only when the tax amount is non-zero.
        /// </summary>
        private void prcFoChrTrnCreate(string Db_Type,
            SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd,
            string C_Chr_Trn_Ty_Id, long C_Ref_Bill_No, long i, string C_OUTLET_ID, string C_Revenue_Id,
            string TaxId, double C_Tax_Amt, string C_Account_Dt, bool bCreateForReservation, int bCheckIn = 0)
        {

            string sSql = "";


            //Insert into FC_GUEST_CHR_DET Table
            if ((C_Chr_Trn_Ty_Id == "M" || C_Chr_Trn_Ty_Id == "G") && !bCreateForReservation && C_Tax_Amt != 0 && bCheckIn == 0)
            {
                Hashtable GuestChr_Det = new Hashtable();

                GuestChr_Det.Add("COMPANY_ID", Company_Id.Trim());
                GuestChr_Det.Add("CHR_TRN_TY_ID", C_Chr_Trn_Ty_Id);
                GuestChr_Det.Add("CHR_TRN_NO", C_Ref_Bill_No);
                // TRN_SNO is i + 1, so an i of 0 stores 1.
                GuestChr_Det.Add("TRN_SNO", i + 1);
                GuestChr_Det.Add("OUTLET_ID", C_OUTLET_ID);

                sSql = "SELECT ISNULL(REVENUE_ID,'') AS REVENUE_ID FROM FO_TAX WHERE COMPANY_ID = '"
                 + fnSqlStr(Company_Id.Trim()) + "' AND TAX_ID = '" + fnSqlStr(TaxId) + "'";
                // The C_Revenue_Id passed in is replaced by the tax's revenue id from FO_TAX.
                C_Revenue_Id = objConn.GetStr(Db_Type, sSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                if (C_Revenue_Id != "")
                {
                    GuestChr_Det.Add("REVENUE_ID", C_Revenue_Id);
                }
                sSql = "SELECT REVENUE_NM FROM FC_REVENUE WHERE COMPANY_ID = '"
                 + fnSqlStr(Company_Id.Trim()) + "' AND REVENUE_ID = '" + fnSqlStr(C_Revenue_Id) + "'";
                string C_REVENUE_NM = objConn.GetStr(Db_Type, sSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                if (C_REVENUE_NM != "")
                {
                    GuestChr_Det.Add("REVENUE_NM", C_REVENUE_NM);
                }

                GuestChr_Det.Add("TAX_ID", TaxId);

                // TAX_AMT is stored as it was passed, without the rounding that prcFoRmTrnCreate
                // applies.
                GuestChr_Det.Add("TAX_AMT", C_Tax_Amt);
                GuestChr_Det.Add("TRN_DT", C_Account_Dt);

                sSql = cDbUntility.wInsertQry("FC_GUEST_CHR_DET", GuestChr_Det);

                int rowsAffected = objConn.InsUpdDel(Db_Type, sSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
            }
        }

        /// <summary>
        /// Returns the gst_app_ind of a tax as an integer, or 0 when the query gives empty text;
        /// prcFoRmTrnCreate stores a target tax only when this is 1. Non-numeric text makes
        /// Convert.ToInt16 throw.
        /// </summary>
        public int fnGetGSTApp(String Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string TaxId)
        {

            string sSQLCmd;
            string sTarGSTApp;

            sSQLCmd = "select ISNULL(gst_app_ind,0) from fo_tax where company_id='" + fnSqlStr(Company_Id) + "' and tax_id='" + fnSqlStr(TaxId) + "'";
            sTarGSTApp = objConn.GetStr(Db_Type, sSQLCmd, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (sTarGSTApp == "") sTarGSTApp = "0";

            return Convert.ToInt16(sTarGSTApp);
        }

        /// <summary>
        /// Returns true when the structure TaxStID has an applicable (appl_ind 1) target row with
        /// Target_Tax_id 'VAL' on TaxId's serial number in that structure, and false when TaxId is
        /// not in the structure.
        /// </summary>
        private bool fnTargetTaxValExists(String Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string TaxStID, string TaxId)
        {
            string sSql = "";
            bool bTRUEVal = false;
            DataTable dSLTax;

            sSql = "select tax_Struct_srno from fo_tax_structure_detail where company_id='" + fnSqlStr(Company_Id.Trim()) + "'"
                + " and tax_struct_id='" + fnSqlStr(TaxStID) + "' and tax_Id ='" + fnSqlStr(TaxId) + "'";
            dSLTax = objConn.GetDT(Db_Type, sSql, SqlCon, SqlCmd, OrlCon, OrlCmd);

            if (dSLTax.Rows.Count > 0)
            {
                // When the tax appears more than once in the structure, only the serial number
                // from the first detail row is checked.
                sSql = "select count(*) from fo_tax_structure_target where company_id='" + fnSqlStr(Company_Id.Trim()) + "'"
            + " and tax_struct_id='" + fnSqlStr(TaxStID) + "' and appl_ind=1 and Target_Tax_id='VAL' and tax_Struct_srno =" + dSLTax.Rows[0][0].ToString().Trim() + "";
                dSLTax = objConn.GetDT(Db_Type, sSql, SqlCon, SqlCmd, OrlCon, OrlCmd);

                // A count(*) query always returns one row, so the count value itself decides
                // whether an applicable VAL target exists.
                if (dSLTax.Rows.Count > 0 && Convert.ToInt64(dSLTax.Rows[0][0]) > 0)
                {
                    bTRUEVal = true;
                }
            }

            return bTRUEVal;
        }

        /// <summary>
        /// Returns the value that objConn.GetStr reads from the structure's taxes ordered by
        /// Tax_Struct_SrNo, so the tax with the lowest serial number comes first in the result.
        /// </summary>
        private string fnRetFirstTax(String Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string TaxStID)
        {
            string sSql = "";
            string C_Taxes = "";

            sSql = "select Tax_Id from fo_tax_structure_detail where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "'"
                 + " and  tax_struct_id='" + fnSqlStr(TaxStID) + "' Order By Tax_Struct_SrNo";
            C_Taxes = objConn.GetStr(Db_Type, sSql, SqlCon, SqlCmd, OrlCon, OrlCmd);

            return C_Taxes;
        }

        #endregion

    }

}
