/*
 * Hands out per-company sequence numbers from FO_TRN_TYPE, using the row for type 'F' or type 'R',
 * and looks up a company's country. Each query runs on a SqlCommand supplied by the caller. The
 * company parameter is set from crCompanyID before the read, reused by the counter UPDATE, and
 * removed at the end. The counter reads use UPDLOCK and HOLDLOCK, so the read and the write-back
 * act as one step inside the caller's transaction.
 */
using System;
using System.Data.SqlClient;
using System.Net.Mail;
using CommonFunction;
using WinMail;
using WinTariffPosting;
using System.Net.Http;
using Newtonsoft.Json;
using wsInit;


namespace ChannelManagerLib
{
    public partial class clsBookingDEDGE
    {
        #region Private Method

        /// <summary>
        /// Uses crCompanyID, or an empty string when it is null. Updating an existing entry instead
        /// of adding a new one avoids a duplicate parameter when the same command is reused.
        /// </summary>
        private void fnSetCompanyParam(SqlCommand sCmd)
        {
            if (sCmd.Parameters.Contains("@crCompanyID"))
                sCmd.Parameters["@crCompanyID"].Value = crCompanyID ?? string.Empty;
            else
                sCmd.Parameters.AddWithValue("@crCompanyID", crCompanyID ?? string.Empty);
        }
        private void fnClearCompanyParam(SqlCommand sCmd)
        {
            if (sCmd.Parameters.Contains("@crCompanyID"))
                sCmd.Parameters.RemoveAt("@crCompanyID");
        }
        private string fnGetCountryID(SqlCommand sCmd)
        {
            // Also overwrites the shared crSql field.
            crSql = "SELECT COUNTRY_ID FROM MST_COMPANY WHERE COMPANY_ID=@crCompanyID";
            sCmd.CommandText = crSql;
            fnSetCompanyParam(sCmd);
            string MyTemp = sCmd.ExecuteScalar().ToString();
            fnClearCompanyParam(sCmd);
            return MyTemp;
        }
        private long fnGetNewFOEventNo(SqlCommand cmdTran)
        {
            long MyNewID = 1;
            string strSql;
            strSql = " SELECT TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) WHERE  COMPANY_ID = @crCompanyID ";
            strSql = strSql + "AND TRN_TY_ID = 'F' ";
            cmdTran.CommandText = strSql;
            fnSetCompanyParam(cmdTran);
            // Convert.ToString turns a missing row (null) into "", so a company without an 'F' row
            // gets 1 and nothing is written.
            string aRes = Convert.ToString(cmdTran.ExecuteScalar());
            if (aRes != "")
            {
                // The read took an update lock held to the end of the transaction, so a second
                // caller waits here until this number is written back.
                MyNewID = Convert.ToInt64(aRes) + 1;
                strSql = "";
                strSql = "UPDATE FO_TRN_TYPE";
                // The new value is joined into the SQL as a number. With a stored TRN_SNO of 41,
                // this writes 42 and returns 42.
                strSql = strSql + " SET TRN_SNO=" + MyNewID;
                strSql = strSql + " WHERE COMPANY_ID = @crCompanyID ";
                strSql = strSql + "AND TRN_TY_ID = 'F' ";
                cmdTran.CommandText = strSql;
                cmdTran.ExecuteNonQuery();
            }
            // Cleared only after the UPDATE, because the UPDATE still needs the company parameter.
            fnClearCompanyParam(cmdTran);
            return MyNewID;
        }
        /// <summary>
        /// After trimming, a strUpdRes of exactly "False" increments and stores the counter. "True"
        /// returns the stored value without writing. Any other text, in any other case, leaves the
        /// result at 1.
        /// </summary>
        private long fnGetNewFOEventNo(string strUpdRes, SqlCommand cmdTran)
        {
            long MyNewID = 1;
            string strSql;
            strSql = " SELECT TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) WHERE  COMPANY_ID = @crCompanyID ";
            strSql = strSql + "AND TRN_TY_ID = 'F' ";
            cmdTran.CommandText = strSql;
            fnSetCompanyParam(cmdTran);
            string aRes = Convert.ToString(cmdTran.ExecuteScalar());
            if (aRes != "")
            {
                if (strUpdRes.Trim() == "False")
                {
                    MyNewID = Convert.ToInt64(aRes) + 1;
                    strSql = "";
                    strSql = "UPDATE FO_TRN_TYPE";
                    strSql = strSql + " SET TRN_SNO=" + MyNewID;
                    strSql = strSql + " WHERE COMPANY_ID = @crCompanyID ";
                    strSql = strSql + "AND TRN_TY_ID = 'F' ";
                    cmdTran.CommandText = strSql;
                    cmdTran.ExecuteNonQuery();
                }
                else if (strUpdRes.Trim() == "True")
                {
                    // With a stored value of 41, this returns 41, the number last handed out.
                    MyNewID = Convert.ToInt64(aRes);
                }
            }
            fnClearCompanyParam(cmdTran);
            return MyNewID;
        }
        /// <summary>
        /// Same steps as the first overload but on the 'R' row: returns the stored value plus one
        /// and writes it back, or returns 1 with no write when the row is missing.
        /// </summary>
        private long fnGetNewFOReserveNo(SqlCommand cmdTran)
        {
            string strSql = string.Empty;
            strSql = " SELECT TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) WHERE COMPANY_ID = @crCompanyID AND TRN_TY_ID = 'R' ";
            cmdTran.CommandText = strSql;
            fnSetCompanyParam(cmdTran);
            string aRes = Convert.ToString(cmdTran.ExecuteScalar());
            long MyNewID;
            MyNewID = 1;
            if (aRes != "")
            {
                MyNewID = Convert.ToInt64(aRes) + 1;
                strSql = "";
                strSql = "update FO_TRN_TYPE set TRN_SNO= " + MyNewID;
                strSql = strSql + " WHERE COMPANY_ID = @crCompanyID AND TRN_TY_ID = 'R' ";
                cmdTran.CommandText = strSql;
                cmdTran.ExecuteNonQuery();
            }
            fnClearCompanyParam(cmdTran);

            return MyNewID;
        }

        #endregion
    }
}
