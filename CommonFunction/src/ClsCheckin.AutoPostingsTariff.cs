/*
 * Copies the rows stored under a reservation number in AAFO0M0282 into AAFO0M0283 under a
 * registration number, then writes every AAFO0M0283 row for that registration to AAFO0M0284 under
 * one new sequence number. The rest of the file holds lookups and copies that run on the same
 * shared command: the next serial in FC_ROOM_TRN, a name from FO_GUEST_INFORM, tax rows moved into
 * FC_ROOM_TRN_T, and a device name decrypted with a company key. fnSetDecalreTariffFor finds the
 * declared rate type for a room and passes it to fnDeclareTariff, which returns the single,
 * double, triple or quadruple rate. Values are placed in SQL text after fnSqlText doubles their
 * quotes. Insert statements come from cDbUntility.wInsertQry, which is given a column-to-value
 * Hashtable. Each reader is loaded into a DataTable and closed before scmd gets its next command
 * text.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


using System.Net.NetworkInformation;
using System.Security.Cryptography;
using wsInit;
using ChannelManagerLib.DAL;
using DBCon = ChannelManagerLib.DAL.DBCon;
using EncryptDecypt;

namespace CommonFunction
{
    public partial class ClsCheckin
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// O'Neil becomes O''Neil. A null input gives an empty string, so callers never get null
        /// back.
        /// </summary>
        private static string fnSqlText(string pValue)
        {
            return pValue == null ? "" : pValue.Replace("'", "''");
        }

        /// <summary>
        /// Runs in three steps. First it reads every AAFO0M0282 row for the company and ResNo. Next
        /// it inserts one AAFO0M0283 row per source row, keyed by RegNo. Last it reads AAFO0M0283
        /// again for RegNo and logs each row into AAFO0M0284 with type I. ArrDt and DepDt are
        /// written exactly as passed. If the first query returns no rows, nothing is written.
        /// </summary>
        private void prcCopyResAutoToChkAuto(string ResNo, string RegNo, string ArrDt, string DepDt)
        {
            string StrQry = "";
            DataTable dtResAuto = new DataTable();
            SqlDataReader sqlReader = null;
            int i;
            Hashtable htInsParams;
            string InsQry;
            int Result;
            DataTable dtChkAuto;

            long MaxSeqNo;
            DataTable DTMAXSEQNO;
            int K;
            Hashtable htInsParamsChkAutoTrn;

            // Style 101 gives mm/dd/yyyy and style 108 gives hh:mm:ss, so CDT and CURDT look like
            // 03/15/2024 14:05:09. When glbalTm holds an offset, CURDT is the current time shifted
            // to that offset by SWITCHOFFSET. Otherwise it is the server's GETDATE().
            StrQry = " SELECT CONVERT(VARCHAR,S_DT,101) AS SDT,CONVERT(VARCHAR,E_DT,101) AS EDT,CONVERT(VARCHAR,C_DT,101) + ' ' + CONVERT(VARCHAR,C_DT,108) AS CDT, CONVERT(VARCHAR," + (glbalTm.Trim() == "" ? "GETDATE()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnSqlText(glbalTm.Trim()) + "')") + ",101) + ' ' + " +
                     "LEFT(CONVERT(VARCHAR," + (glbalTm.Trim() == "" ? "GETDATE()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnSqlText(glbalTm.Trim()) + "')") + ",108),8) AS CURDT, * FROM AAFO0M0282 " +
                     "WHERE COMPANY_ID = '" + fnSqlText(compId.Trim()) + "' AND R_N = '" + fnSqlText(ResNo) + "'";

            dtResAuto = new DataTable();
            sqlReader = null;
            scmd.CommandText = StrQry;
            // The reader runs on the shared scmd and is closed before the next command text is set
            // on that same command.
            sqlReader = scmd.ExecuteReader();
            dtResAuto.Load(sqlReader);
            sqlReader.Close();
            sqlReader.Dispose();
            sqlReader = null;
            if (dtResAuto != null && dtResAuto.Rows.Count > 0)
            {
                for (i = 0; i < dtResAuto.Rows.Count; i++)
                {
                    htInsParams = new Hashtable();
                    htInsParams.Add("COMPANY_ID", compId);
                    htInsParams.Add("R_N", RegNo);
                    htInsParams.Add("S_N", dtResAuto.Rows[i]["S_N"].ToString().Trim());
                    // A blank or 0 indicator is stored as 1. Any other value is copied unchanged.
                    if ((dtResAuto.Rows[i]["S_IND"].ToString().Trim() == "0" || dtResAuto.Rows[i]["S_IND"].ToString().Trim() == ""))
                    {
                        htInsParams.Add("S_IND", 1);
                    }
                    else
                    {
                        htInsParams.Add("S_IND", dtResAuto.Rows[i]["S_IND"].ToString().Trim());
                    }
                    // This test reads the source indicator, not the value just stored. Only rows
                    // whose S_IND is exactly 1 take ArrDt and DepDt. A row whose source was 0 or
                    // blank is stored with 1 but keeps its own SDT and EDT.
                    if (dtResAuto.Rows[i]["S_IND"].ToString().Trim() == "1")
                    {
                        htInsParams.Add("S_DT", ArrDt);
                        htInsParams.Add("E_DT", DepDt);
                    }
                    else
                    {
                        htInsParams.Add("S_DT", dtResAuto.Rows[i]["SDT"].ToString().Trim());
                        htInsParams.Add("E_DT", dtResAuto.Rows[i]["EDT"].ToString().Trim());
                    }
                    htInsParams.Add("R_I", dtResAuto.Rows[i]["R_I"].ToString().Trim());
                    htInsParams.Add("O_I", dtResAuto.Rows[i]["O_I"].ToString().Trim());
                    // C_A is added only when it is not blank, so otherwise wInsertQry gets no
                    // entry for that column.
                    if (dtResAuto.Rows[i]["C_A"].ToString().Trim() != "")
                    {
                        htInsParams.Add("C_A", dtResAuto.Rows[i]["C_A"].ToString().Trim());
                    }
                    // The creator falls back to the current UserId when the source row has none.
                    if (dtResAuto.Rows[i]["C_By"].ToString().Trim() != "")
                    {
                        htInsParams.Add("C_By", dtResAuto.Rows[i]["C_By"].ToString().Trim());
                    }
                    else
                    {
                        htInsParams.Add("C_By", UserId);
                    }
                    // The creation time falls back to CURDT, the current time adjusted for the
                    // offset, when the source row has none.
                    if (dtResAuto.Rows[i]["CDT"].ToString().Trim() != "")
                    {
                        htInsParams.Add("C_Dt", dtResAuto.Rows[i]["CDT"].ToString().Trim());
                    }
                    else
                    {
                        htInsParams.Add("C_Dt", dtResAuto.Rows[i]["CURDT"].ToString().Trim());
                    }
                    // The update stamp is always the current user and CURDT, whatever the source
                    // row held.
                    htInsParams.Add("U_By", UserId);
                    htInsParams.Add("U_Dt", dtResAuto.Rows[i]["CURDT"].ToString().Trim());

                    htInsParams.Add("C_ID", dtResAuto.Rows[i]["C_ID"].ToString().Trim());
                    if ((dtResAuto.Rows[i]["A_IND"].ToString().Trim() == "0" || dtResAuto.Rows[i]["A_IND"].ToString().Trim() == ""))
                    {
                        htInsParams.Add("A_IND", 1);
                    }
                    else
                    {
                        htInsParams.Add("A_IND", dtResAuto.Rows[i]["A_IND"].ToString().Trim());
                    }



                    // wInsertQry builds INSERT text for AAFO0M0283 from the Hashtable.
                    // scmd.Connection is set to sqlconn again before each statement runs.
                    InsQry = cDbUntility.wInsertQry("AAFO0M0283", htInsParams);
                    scmd.Connection = sqlconn;
                    scmd.CommandText = InsQry;
                    Result = scmd.ExecuteNonQuery();
                    htInsParams.Clear();
                }

                // Reads back every AAFO0M0283 row for RegNo. That includes rows stored before this
                // call as well as those just inserted, so all of them are logged below. UDT adds
                // the update stamp in the same mm/dd/yyyy hh:mm:ss form.
                StrQry = "SELECT CONVERT(VARCHAR,S_DT,101) AS SDT,CONVERT(VARCHAR,E_DT,101) AS EDT,CONVERT(VARCHAR,C_DT,101) + ' ' + CONVERT(VARCHAR,C_DT,108) AS CDT, " +
                     "CONVERT(VARCHAR,U_DT,101) + ' ' + CONVERT(VARCHAR,U_DT,108) AS UDT,CONVERT(VARCHAR," + (glbalTm.Trim() == "" ? "GETDATE()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnSqlText(glbalTm.Trim()) + "')") + ",101) + ' ' + " +
                     "LEFT(CONVERT(VARCHAR," + (glbalTm.Trim() == "" ? "GETDATE()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnSqlText(glbalTm.Trim()) + "')") + ",108),8) AS CURDT," +
                     "* from AAFO0M0283 Where Company_Id='" + fnSqlText(compId.Trim()) + "' and R_N='" + fnSqlText(RegNo) + "'";
                dtChkAuto = new DataTable();
                scmd.CommandText = StrQry;
                sqlReader = scmd.ExecuteReader();
                dtChkAuto.Load(sqlReader);
                sqlReader.Close();
                sqlReader.Dispose();
                sqlReader = null;
                if (dtChkAuto != null && dtChkAuto.Rows.Count > 0)
                {
                    // Looks up the highest type-I sequence number for this registration. R_N is
                    // bound as @R_N, using the first row's R_N, which matched RegNo in the query
                    // above.
                    StrQry = "Select Max(Seq_No) as MaxSeqNo from AAFO0M0284 Where Company_Id ='" + fnSqlText(compId.Trim()) + "' and Ty_Id = 'I' and R_N = @R_N";
                    MaxSeqNo = 0;
                    DTMAXSEQNO = new DataTable();
                    scmd.CommandText = StrQry;
                    scmd.Parameters.AddWithValue("@R_N", dtChkAuto.Rows[0]["R_N"].ToString().Trim());
                    // The finally block removes @R_N even if the read throws, so later commands
                    // that reuse the shared scmd do not carry the parameter along.
                    try
                    {
                        sqlReader = scmd.ExecuteReader();
                        DTMAXSEQNO.Load(sqlReader);
                        sqlReader.Close();
                        sqlReader.Dispose();
                        sqlReader = null;
                    }
                    finally
                    {
                        if (scmd.Parameters.Contains("@R_N"))
                        {
                            scmd.Parameters.RemoveAt("@R_N");
                        }
                    }
                    // MAX over no rows returns NULL, which reads back as blank, so MaxSeqNo stays
                    // 0.
                    if (DTMAXSEQNO != null && DTMAXSEQNO.Rows.Count > 0)
                    {
                        if (DTMAXSEQNO.Rows[0]["MaxSeqNo"].ToString().Trim() != "")
                        {
                            MaxSeqNo = Convert.ToInt64(DTMAXSEQNO.Rows[0]["MaxSeqNo"].ToString().Trim());
                        }
                    }

                    // An empty table makes this batch number 1, and a stored maximum of 4 makes it
                    // 5. Every row written in the loop below shares this single number.
                    MaxSeqNo++;
                    for (K = 0; K < dtChkAuto.Rows.Count; K++)
                    {
                        // Optional columns are added only when not blank, as in the first loop.
                        // R_I, O_I, CUR_I, C_ID and the audit columns are always copied from the
                        // AAFO0M0283 row.
                        htInsParamsChkAutoTrn = new Hashtable();
                        htInsParamsChkAutoTrn.Add("COMPANY_ID", compId.Trim());
                        htInsParamsChkAutoTrn.Add("TY_ID", "I");
                        htInsParamsChkAutoTrn.Add("SEQ_NO", MaxSeqNo);

                        if (dtChkAuto.Rows[K]["R_N"].ToString().Trim() != "")
                        {
                            htInsParamsChkAutoTrn.Add("R_N", dtChkAuto.Rows[K]["R_N"].ToString().Trim());
                        }

                        if (dtChkAuto.Rows[K]["S_N"].ToString().Trim() != "")
                        {
                            htInsParamsChkAutoTrn.Add("S_N", dtChkAuto.Rows[K]["S_N"].ToString().Trim());
                        }
                        htInsParamsChkAutoTrn.Add("R_I", dtChkAuto.Rows[K]["R_I"].ToString().Trim());
                        htInsParamsChkAutoTrn.Add("O_I", dtChkAuto.Rows[K]["O_I"].ToString().Trim());
                        if (dtChkAuto.Rows[K]["S_IND"].ToString().Trim() != "")
                        {
                            htInsParamsChkAutoTrn.Add("S_IND", dtChkAuto.Rows[K]["S_IND"].ToString().Trim());
                        }
                        htInsParamsChkAutoTrn.Add("S_DT", dtChkAuto.Rows[K]["SDT"].ToString().Trim());
                        htInsParamsChkAutoTrn.Add("E_DT", dtChkAuto.Rows[K]["EDT"].ToString().Trim());
                        if (dtChkAuto.Rows[K]["C_A"].ToString().Trim() != "")
                        {
                            htInsParamsChkAutoTrn.Add("C_A", dtChkAuto.Rows[K]["C_A"].ToString().Trim());
                        }
                        htInsParamsChkAutoTrn.Add("C_NR", dtChkAuto.Rows[K]["C_NR"].ToString().Trim());
                        htInsParamsChkAutoTrn.Add("C_BY", dtChkAuto.Rows[K]["C_BY"].ToString().Trim());
                        htInsParamsChkAutoTrn.Add("C_Dt", dtChkAuto.Rows[K]["CDT"].ToString().Trim());
                        htInsParamsChkAutoTrn.Add("U_By", dtChkAuto.Rows[K]["U_By"].ToString().Trim());
                        htInsParamsChkAutoTrn.Add("U_Dt", dtChkAuto.Rows[K]["UDT"].ToString().Trim());
                        if (dtChkAuto.Rows[K]["A_IND"].ToString().Trim() != "")
                        {
                            htInsParamsChkAutoTrn.Add("A_IND", dtChkAuto.Rows[K]["A_IND"].ToString().Trim());
                        }
                        if (dtChkAuto.Rows[K]["B_IND"].ToString().Trim() != "")
                        {
                            htInsParamsChkAutoTrn.Add("B_IND", dtChkAuto.Rows[K]["B_IND"].ToString().Trim());
                        }
                        if (dtChkAuto.Rows[K]["C_IND"].ToString().Trim() != "")
                        {
                            htInsParamsChkAutoTrn.Add("C_IND", dtChkAuto.Rows[K]["C_IND"].ToString().Trim());
                        }
                        htInsParamsChkAutoTrn.Add("CUR_I", dtChkAuto.Rows[K]["CUR_I"].ToString().Trim());
                        if (dtChkAuto.Rows[K]["CHR_R"].ToString().Trim() != "")
                        {
                            htInsParamsChkAutoTrn.Add("CHR_R", dtChkAuto.Rows[K]["CHR_R"].ToString().Trim());
                        }
                        if (dtChkAuto.Rows[K]["Q_T"].ToString().Trim() != "")
                        {
                            htInsParamsChkAutoTrn.Add("Q_T", dtChkAuto.Rows[K]["Q_T"].ToString().Trim());
                        }
                        htInsParamsChkAutoTrn.Add("C_ID", dtChkAuto.Rows[K]["C_ID"].ToString().Trim());
                        if (dtChkAuto.Rows[K]["C_AM"].ToString().Trim() != "")
                        {
                            htInsParamsChkAutoTrn.Add("C_AM", dtChkAuto.Rows[K]["C_AM"].ToString().Trim());
                        }
                        // R_By and R_Dt record who made this copy and when, using the current
                        // UserId and CURDT. The C_ and U_ audit columns keep the AAFO0M0283
                        // values.
                        htInsParamsChkAutoTrn.Add("R_By", UserId);
                        htInsParamsChkAutoTrn.Add("R_Dt", dtChkAuto.Rows[K]["CURDT"].ToString().Trim());

                        string InsStrChkAutoTrn = "";

                        InsStrChkAutoTrn = cDbUntility.wInsertQry("AAFO0M0284", htInsParamsChkAutoTrn);

                        scmd.Connection = sqlconn;
                        scmd.CommandText = InsStrChkAutoTrn;
                        Result = scmd.ExecuteNonQuery();
                        htInsParamsChkAutoTrn.Clear();

                    }
                }
            }
        }
        /// <summary>
        /// Reads a key from the company row's s4_id column and the DEV_NM stored for ImeiNo in
        /// AAMSTM0392, then decrypts DEV_NM with that key. With IsTrans set to Y both reads use the
        /// shared scmd. Any other value reads through a separate DBCon on cmnConString. Every
        /// exception is logged through LogFileErr and turns into a null return, so callers must
        /// handle null as well as text.
        /// </summary>
        public string GetDeviceName(string ImeiNo, string IsTrans)
        {
            DBCon objCon = new DBCon(cmnConString);

            ClsEncryptDecrypt objEncryptDecrypt = new ClsEncryptDecrypt();
            try
            {
                string StrQry = "";
                string StrKey = "";
                string StrSk = "";
                string StrKey1 = "";
                SqlDataReader sqlReader = null;
                // Of the columns selected here, only s4_id is used below.
                StrQry = " Select a4_id,b4_id,c4_id,d4_id,e4_id,f4_id,g4_id,h4_id,i4_id,j4_id,k4_id,l4_id, m4_id,n4_id,o4_id,p4_id,q4_id,r4_id,s4_id,t4_id,u4_id,v4_id,w4_id,x4_id,y4_id,z4_id " +
                      " from mst_company where company_id='" + fnSqlText(compId.Trim()) + "'";

                DataTable dtEnDec = new DataTable();
                if (IsTrans == "Y")
                {
                    scmd.CommandText = StrQry;
                    sqlReader = scmd.ExecuteReader();
                    dtEnDec.Load(sqlReader);
                    sqlReader.Close();
                    sqlReader.Dispose();
                    sqlReader = null;
                }
                else
                {
                    dtEnDec = objCon.GetDatatable(StrQry);
                }
                if (dtEnDec != null && dtEnDec.Rows.Count > 0)
                {
                    StrSk = dtEnDec.Rows[0]["s4_id"].ToString().Trim();
                }
                // D_D is matched to ImeiNo within the current company. Only the first row's DEV_NM
                // is used.
                StrQry = "SELECT DEV_NM FROM AAMSTM0392 WHERE D_D = '" + fnSqlText(ImeiNo) + "'" +
                         "AND COMPANY_ID = '" + fnSqlText(compId.Trim()) + "'";

                DataTable dtGetDevName = new DataTable();
                if (IsTrans == "Y")
                {
                    scmd.CommandText = StrQry;
                    sqlReader = scmd.ExecuteReader();
                    dtGetDevName.Load(sqlReader);
                    sqlReader.Close();
                    sqlReader.Dispose();
                    sqlReader = null;
                }
                else
                {
                    dtGetDevName = objCon.GetDatatable(StrQry);
                }
                if (dtGetDevName != null && dtGetDevName.Rows.Count > 0)
                {
                    StrKey = dtGetDevName.Rows[0]["DEV_NM"].ToString().Trim();
                }
                // The decryption key is the s4_id value read above.
                StrKey1 = objEncryptDecrypt.fnDecrypt(StrKey, StrSk);
                // Removes every NUL character from the decrypted text, so padding of that kind
                // never reaches the caller.
                StrKey1 = StrKey1.Replace("\0", string.Empty);
                return StrKey1;
            }
            catch (Exception e)
            {
                LogFileErr("exception " + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns the highest sno in FC_ROOM_TRN for the registration plus one. A maximum of 7
        /// gives 8, and a registration with no rows gives 1 because MAX returns NULL, read back as
        /// blank. pRegNo is a long written into the SQL as a plain number, without quotes.
        /// </summary>
        private long fnRetMaxSno(long pRegNo)
        {
            long _RetVal = 0;
            string strQry = "";
            strQry = "Select Max(sno) As sno From FC_ROOM_TRN Where Company_Id ='" + fnSqlText(compId.Trim()) + "' and Reg_No =" + pRegNo + "";
            SqlDataReader sqlReader = null;
            DataTable DtMax = new DataTable();
            scmd.CommandText = strQry;
            sqlReader = scmd.ExecuteReader();
            DtMax.Load(sqlReader);
            sqlReader.Close();
            sqlReader.Dispose();
            sqlReader = null;
            if (DtMax != null && DtMax.Rows.Count > 0)
            {
                if (DtMax.Rows[0]["sno"].ToString().Trim() != "")
                    _RetVal = Convert.ToInt64(DtMax.Rows[0]["sno"].ToString().Trim());
                else
                    _RetVal = 0;
            }

            _RetVal = _RetVal + 1;
            return _RetVal;
        }


        /// <summary>
        /// Looks up GUEST_INFORM_NM for inform type 9 and the given id. An empty string comes back
        /// when no row matches.
        /// </summary>
        private string fnRetTrnTy(string TrnTyId)
        {
            string StrQry = "";
            string RetVal = "";
            StrQry = "SELECT GUEST_INFORM_NM FROM FO_GUEST_INFORM Where Company_Id = '" + fnSqlText(compId.Trim()) + "' and GUEST_INFORM_TY_ID = '9'" + 
                     " and GUEST_INFORM_ID ='" + fnSqlText(TrnTyId) + "'";
            SqlDataReader sqlReader = null;
            DataTable dtTy = new DataTable();
            scmd.CommandText = StrQry;
            sqlReader = scmd.ExecuteReader();
            dtTy.Load(sqlReader);
            sqlReader.Close();
            sqlReader.Dispose();
            sqlReader = null;
            if (dtTy != null && dtTy.Rows.Count > 0)
            {
                RetVal = dtTy.Rows[0]["GUEST_INFORM_NM"].ToString().Trim();
            }
            return RetVal;
        }
        /// <summary>
        /// Copies every FO_MISC_T tax row of one transaction into FC_ROOM_TRN_T, keyed by
        /// registration, room transaction serial and split number. Chr_Trn_No and Chr_Trn_Ty_Id
        /// keep a link back to the source transaction. A split number of 0 is stored as 1.
        /// </summary>
        private void fnMoveThaiTaxDets(long pTrn_No, string pMiscTyId, long pRegNo, int pSplitNo, long pFcRmTrnSno)
        {
            string StrQry = "";
            if (pSplitNo == 0)
                pSplitNo = 1;
            StrQry = "Select * from FO_MISC_T Where Company_Id ='" + fnSqlText(compId.Trim()) + "' and Misc_Ty_Id ='" + fnSqlText(pMiscTyId) + "' and  Trn_No=" + pTrn_No + "";
            SqlDataReader sqlReader = null;
            DataTable DtTaxTrn = new DataTable();
            scmd.CommandText = StrQry;
            sqlReader = scmd.ExecuteReader();
            DtTaxTrn.Load(sqlReader);
            sqlReader.Close();
            sqlReader.Dispose();
            sqlReader = null;
            if (DtTaxTrn != null && DtTaxTrn.Rows.Count > 0)
            {
                for (int i = 0; i < DtTaxTrn.Rows.Count; i++)
                {
                    Hashtable htFcTaxTypeTrn = new Hashtable();
                    htFcTaxTypeTrn.Add("COMPANY_ID", compId);
                    htFcTaxTypeTrn.Add("Reg_No", pRegNo);
                    htFcTaxTypeTrn.Add("sno", pFcRmTrnSno);
                    htFcTaxTypeTrn.Add("Sp_No", pSplitNo);
                    htFcTaxTypeTrn.Add("T_ID", DtTaxTrn.Rows[i]["T_ID"].ToString().Trim());


                    if (pMiscTyId == "R")
                    {
                        if (DtTaxTrn.Rows[i]["T_A"].ToString().Trim() != "")
                        {
                            htFcTaxTypeTrn.Add("T_A", Convert.ToDouble(DtTaxTrn.Rows[i]["T_A"].ToString().Trim()) * -1);
                        }
                        else
                        {
                            htFcTaxTypeTrn.Add("T_A", -1);
                        }

                        if (DtTaxTrn.Rows[i]["T_T"].ToString().Trim() != "")
                        {
                            htFcTaxTypeTrn.Add("T_T", Convert.ToDouble(DtTaxTrn.Rows[i]["T_T"].ToString().Trim()) * -1);
                        }
                        else
                        {
                            htFcTaxTypeTrn.Add("T_T", -1);
                        }

                    }
                    else
                    {
                        // Any other type copies both amounts as the original text, blanks
                        // included.
                        htFcTaxTypeTrn.Add("T_A", DtTaxTrn.Rows[i]["T_A"].ToString().Trim());
                        htFcTaxTypeTrn.Add("T_T", DtTaxTrn.Rows[i]["T_T"].ToString().Trim());
                    }
                    htFcTaxTypeTrn.Add("T_P", DtTaxTrn.Rows[i]["T_P"].ToString().Trim());
                    htFcTaxTypeTrn.Add("Chr_Trn_No", pTrn_No);
                    htFcTaxTypeTrn.Add("Chr_Trn_Ty_Id", pMiscTyId);


                    string InsStrFcTaxTypeTrn = "";

                    InsStrFcTaxTypeTrn = cDbUntility.wInsertQry("FC_ROOM_TRN_T", htFcTaxTypeTrn);

                    scmd.Connection = sqlconn;
                    scmd.CommandText = InsStrFcTaxTypeTrn;
                    int Result2 = scmd.ExecuteNonQuery();
                    htFcTaxTypeTrn.Clear();
                }
            }
        }


        /// <summary>
        /// Reads the business date from FO_CONTROL and finds the DD_TY_ID whose FROM_DT to TO_DT
        /// window holds the month and day of vArrDt, for the given room type, rate type and
        /// currency. That id is passed to fnDeclareTariff, which returns the single-occupancy rate.
        /// When no DD_TY_ID is found, the method returns 0 without calling it.
        /// </summary>
        private double fnSetDecalreTariffFor(string vRoomTyId, string vRateTyId, string vCurrencyId, string vArrDt, int D2_IND)
        {
            string StrQry;
            string DdTyId = "";
            SqlDataReader sqlReader = null;
            string FDate = "";
            double DecAmt = 0;
            string vRateCat = "";
            string vConDt = "";
            StrQry = "SELECT CONVERT(VARCHAR,CUR_DT,101) AS CURDT FROM FO_CONTROL WHERE COMPANY_ID = '" + fnSqlText(compId) + "'";
            DataTable dtCurDt = new DataTable();
            scmd.CommandText = StrQry;
            sqlReader = scmd.ExecuteReader();
            dtCurDt.Load(sqlReader);
            sqlReader.Close();
            sqlReader.Dispose();
            sqlReader = null;
            if (dtCurDt != null && dtCurDt.Rows.Count > 0)
            {
                vConDt = dtCurDt.Rows[0]["CURDT"].ToString().Trim();
            }
            if (vArrDt != "")
            {
                // Joins month and day, so 03/15/2024 becomes 0315. A non-empty date without a
                // slash throws IndexOutOfRangeException at arrdate[1].
                String[] arrdate = vArrDt.Split('/');
                FDate = arrdate[0].Trim() + arrdate[1].Trim();
            }
            if (D2_IND == 1 && vRateCat == "V")
            {
                // This query takes TAX_RK_RT from the AAFO0M0005 row whose Sno has an approved
                // (Ap_Ind 1) AAFO0M0006 rate on the business date. The subquery is compared with
                // =, so more than one distinct Sno makes SQL Server raise an error.
                StrQry = "Select TAX_RK_RT as DD_TY_ID FROM AAFO0M0005 Where Company_Id  = '" + fnSqlText(compId) + "' And" +
                        " Rm_Ty = '" + fnSqlText(vRoomTyId) + "' And " +
                        "Rt_Ty = '" + fnSqlText(vRateTyId) + "' And " +
                        "Cr_Id = '" + fnSqlText(vCurrencyId) + "' And " +
                        "Sno = (Select Distinct Sno from AAFO0M0006 Where Company_Id  = '" + fnSqlText(compId) + "' And " +
                        "Rm_Ty = '" + fnSqlText(vRoomTyId) + "' And Rt_Ty = '" + fnSqlText(vRateTyId) + "' And   Cr_Id = '" + fnSqlText(vCurrencyId) + "' And  RT_DT = '" + fnSqlText(vConDt) + "' And Ap_Ind = 1 )";
            }
            else
            {
                // FROM_DT and TO_DT are compared as text with the month-day string, for example
                // '0315' >= FROM_DT and '0315' <= TO_DT.
                StrQry = "Select DD_TY_ID FROM FO_ROOM_TYPE_TARIFF Where Company_Id  = '" + fnSqlText(compId) + "' And     Room_Ty_Id  = '" + fnSqlText(vRoomTyId) + "' And " +
                                         "Rate_Ty_Id  = '" + fnSqlText(vRateTyId) + "' And Currency_Id = '" + fnSqlText(vCurrencyId) + "' And '" + fnSqlText(FDate) + "' >= FROM_DT And '" + fnSqlText(FDate) + "' <= TO_DT";
            }
            DataTable dtTariff = new DataTable();
            scmd.CommandText = StrQry;
            sqlReader = scmd.ExecuteReader();
            dtTariff.Load(sqlReader);
            sqlReader.Close();
            sqlReader.Dispose();
            sqlReader = null;
            if (dtTariff != null && dtTariff.Rows.Count > 0)
            {
                DdTyId = dtTariff.Rows[0]["DD_TY_ID"].ToString().Trim();
            }
            if (DdTyId != "")
            {
                // vConDt is passed both as the arrival date and as C_From_Dt, so fnDeclareTariff
                // picks its window by the business date, not vArrDt. The value "1" selects the
                // single rate.
                DecAmt = fnDeclareTariff(vRoomTyId, DdTyId, vCurrencyId, vConDt, "1", D2_IND, vRateCat, vConDt);
            }
            return DecAmt;
        }
        /// <summary>
        /// Returns one occupancy rate for a room type, rate type and currency. When D2_IND is 1 and
        /// RateCat is V, the rate comes from the approved AAFO0M0006 row for the business date.
        /// Otherwise it comes from the FO_ROOM_TYPE_TARIFF row whose window holds the key month and
        /// day. The result is 0 when no row matches, when the chosen column is blank, or when
        /// vTrfOccFor is not 1 to 4.
        /// </summary>
        public double fnDeclareTariff(string vRoomTyId, string vDefTyId, string vCurrencyId, string vArrDt, string vTrfOccFor, int D2_IND, string RateCat, string C_From_Dt)
        {
            SqlDataReader sqlReader = null;
            string vArrDate = "";
            double vDecTar = 0;
            String sqlText = "";
            string arrdate;
            string vConDt = "";

            // The business date read here is used only to match RT_DT on the AAFO0M0006 branch.
            string strSP = "SELECT CONVERT(VARCHAR,CUR_DT,101) AS CURDT FROM FO_CONTROL WHERE COMPANY_ID = '" + fnSqlText(compId) + "'";
            DataTable dtDStrSP = new DataTable();
            scmd.CommandText = strSP;
            sqlReader = scmd.ExecuteReader();
            dtDStrSP.Load(sqlReader);
            sqlReader.Close();
            sqlReader.Dispose();
            sqlReader = null;
            if (dtDStrSP != null && dtDStrSP.Rows.Count > 0)
            {
                vConDt = dtDStrSP.Rows[0]["CURDT"].ToString().Trim();
            }
            // C_From_Dt, when not blank, decides the window instead of vArrDt. Both are reduced to
            // month and day, so 12/31/2024 becomes 1231.
            if (C_From_Dt != "")
            {
                //Only the From Date should be there in define tariff this row only
                String[] SDate = C_From_Dt.Split('/');
                vArrDate = SDate[0].Trim() + SDate[1].Trim();
            }
            else
            {
                // Here vArrDt must hold a slash. A value without one throws
                // IndexOutOfRangeException, and null throws NullReferenceException.
                arrdate = vArrDt;
                String[] strlist = arrdate.Split('/');
                vArrDate = strlist[0].Trim() + strlist[1].Trim();
            }
            if (D2_IND == 1 && RateCat == "V")
            {
                // RT_1 to RT_4 are renamed to the FO_ROOM_TYPE_TARIFF column names so that the
                // code below reads either result the same way. This branch matches RT_DT exactly
                // against the business-date text and does not use vArrDate.
                sqlText = " Select RT_1 as TAR_SINGLE, Rt_2 as Tar_Double, Rt_3 as Tar_Triple, Rt_4 as Tar_Quadr From AAFO0M0006 Where Upper(Company_Id) = '" + fnSqlText(compId) + "'" +
                          " And Rt_Ty = '" + fnSqlText(vDefTyId) + "' And  Upper(Rm_Ty) = '" + fnSqlText(vRoomTyId) + "' And Upper(Cr_Id) = '" + fnSqlText(vCurrencyId) + "' And RT_DT = '" + fnSqlText(vConDt) + "' And Ap_Ind =1";

            }
            else
            {
                sqlText = " Select  TAR_SINGLE, TAR_DOUBLE, TAR_TRIPLE, TAR_QUADR  FROM FO_ROOM_TYPE_TARIFF Where Company_Id  = '" + fnSqlText(compId) + "' And Room_Ty_Id  = '" + fnSqlText(vRoomTyId) + "' And " +
                                    "Rate_Ty_Id  = '" + fnSqlText(vDefTyId) + "' And Currency_Id = '" + fnSqlText(vCurrencyId) + "' And '" + fnSqlText(vArrDate) + "' >= FROM_DT And '" + fnSqlText(vArrDate) + "' <= TO_DT";

            }
            DataTable dtTariff = new DataTable();
            scmd.CommandText = sqlText;
            sqlReader = scmd.ExecuteReader();
            dtTariff.Load(sqlReader);
            sqlReader.Close();
            sqlReader.Dispose();
            sqlReader = null;
            if (dtTariff != null && dtTariff.Rows.Count > 0)
            {
                // Only the first row is read. The values 1, 2, 3 and 4 select the single, double,
                // triple and quadruple columns, and a blank column leaves the result at 0.
                if (vTrfOccFor == "1")
                {
                    if (dtTariff.Rows[0]["TAR_SINGLE"].ToString().Trim() != "")
                        vDecTar = Convert.ToDouble(dtTariff.Rows[0]["TAR_SINGLE"].ToString().Trim());
                }
                else if (vTrfOccFor == "2")
                {
                    if (dtTariff.Rows[0]["TAR_DOUBLE"].ToString().Trim() != "")
                        vDecTar = Convert.ToDouble(dtTariff.Rows[0]["TAR_DOUBLE"].ToString().Trim());
                }
                else if (vTrfOccFor == "3")
                {
                    if (dtTariff.Rows[0]["TAR_TRIPLE"].ToString().Trim() != "")
                        vDecTar = Convert.ToDouble(dtTariff.Rows[0]["TAR_TRIPLE"].ToString().Trim());
                }
                else if (vTrfOccFor == "4")
                {
                    if (dtTariff.Rows[0]["TAR_QUADR"].ToString().Trim() != "")
                        vDecTar = Convert.ToDouble(dtTariff.Rows[0]["TAR_QUADR"].ToString().Trim());
                }

            }

            return vDecTar;
        }





    }
}
