/*
 * Issues per-company running numbers from the FO_TRN_TYPE counter table and looks up a company's
 * country, all through a SqlCommand the caller supplies. Each query binds the company ID under one
 * named parameter before it runs and unbinds it in a finally block, so the same command can run
 * later statements without a duplicate parameter. The counter methods read TRN_SNO for one
 * transaction type ('F' or 'R'), add one, write the new value back and return it.
 */
using System;

using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Mail;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Serialization;
using System.Xml.Serialization;



namespace ChannelManagerLib
{
    public partial class clsBookingSTM
    {

        /// <summary>
        /// Every query's SQL text and both helpers use this name, so they must match.
        /// </summary>
        private const string crCompanyParam = "@prmCompanyID";

        private void fnAddCompanyParam(SqlCommand cmd)
        {
            // A null company ID is bound as an empty string.
            cmd.Parameters.AddWithValue(crCompanyParam, crCompanyID ?? string.Empty);
        }

        private void fnRemoveCompanyParam(SqlCommand cmd)
        {
            // The Contains check makes removal harmless when the parameter was never added.
            if (cmd.Parameters.Contains(crCompanyParam))
                cmd.Parameters.RemoveAt(crCompanyParam);
        }

        private string fnGetCountryID(SqlCommand sCmd)
        {

            // This overwrites the shared crSql field and the command's text, so callers must set
            // their own text again afterwards.
            crSql = "SELECT COUNTRY_ID FROM MST_COMPANY WHERE COMPANY_ID=" + crCompanyParam;
            sCmd.CommandText = crSql;
            fnAddCompanyParam(sCmd);
            try
            {
                return sCmd.ExecuteScalar().ToString();
            }
            finally
            {
                fnRemoveCompanyParam(sCmd);
            }

        }

        /// <summary>
        /// Example: a stored TRN_SNO of 41 for type 'F' is updated to 42, and 42 is returned.
        /// </summary>
        private long fnGetNewFOEventNo(SqlCommand cmdTran)
        {

            string strSql;
            long llngNo = 1;
            strSql = " SELECT TRN_SNO " +
                    "FROM FO_TRN_TYPE " +
                    " WHERE " +
                    " COMPANY_ID = " + crCompanyParam + " " +
                    "AND TRN_TY_ID = 'F' ";
            cmdTran.CommandText = strSql;
            fnAddCompanyParam(cmdTran);
            try
            {
                string strTrnrNo = Convert.ToString(cmdTran.ExecuteScalar());
                // Convert.ToString turns null or DBNull into an empty string. A missing counter
                // row therefore returns 1 and writes nothing.
                if (strTrnrNo != "")
                {
                    llngNo = Convert.ToInt64(strTrnrNo) + 1;
                    // The new number is written into the SQL as a literal. The company parameter
                    // is still bound here, so the UPDATE reuses it before the finally block
                    // removes it.
                    strSql = "UPDATE FO_TRN_TYPE SET TRN_SNO=" + llngNo + " WHERE " +
                             "COMPANY_ID = " + crCompanyParam + " " +
                             "AND TRN_TY_ID = 'F' ";
                    cmdTran.CommandText = strSql;
                    cmdTran.ExecuteNonQuery();
                }
            }
            finally
            {
                fnRemoveCompanyParam(cmdTran);
            }

            return llngNo;

        }

        /// <summary>
        /// strUpdRes chooses between taking the next number and reading the current one without
        /// advancing it.
        /// </summary>
        private long fnGetNewFOEventNo(string strUpdRes, SqlCommand cmdTran)
        {

            string strSql;
            long llngNo = 1;
            strSql = " SELECT TRN_SNO " +
                    "FROM FO_TRN_TYPE " +
                    " WHERE " +
                    " COMPANY_ID = " + crCompanyParam + " " +
                    "AND TRN_TY_ID = 'F' ";
            cmdTran.CommandText = strSql;
            fnAddCompanyParam(cmdTran);
            try
            {
                string strTrnrNo = Convert.ToString(cmdTran.ExecuteScalar());
                if (strTrnrNo != "")
                {
                    // The match is exact and case-sensitive after trimming. Any other text leaves
                    // llngNo at 1.
                    if (strUpdRes.Trim() == "False")
                    {

                        llngNo = Convert.ToInt64(strTrnrNo) + 1;
                        strSql = "UPDATE FO_TRN_TYPE SET TRN_SNO=" + llngNo + " WHERE " +
                                 "COMPANY_ID = " + crCompanyParam + " " +
                                 "AND TRN_TY_ID = 'F' ";
                        cmdTran.CommandText = strSql;
                        cmdTran.ExecuteNonQuery();
                    }
                    else if (strUpdRes.Trim() == "True")
                        llngNo = Convert.ToInt64(strTrnrNo);
                }
            }
            finally
            {
                fnRemoveCompanyParam(cmdTran);
            }

            return llngNo;

        }


        /// <summary>
        /// This follows the same read, increment and write-back steps as the event counter, but for
        /// type 'R'.
        /// </summary>
        private long fnGetNewFOReserveNo(SqlCommand cmdTran)
        {


            string strSql = string.Empty;
            strSql = " SELECT TRN_SNO " +
                    " FROM FO_TRN_TYPE " +
                    " WHERE" +
                    " COMPANY_ID = " + crCompanyParam +
                    " AND TRN_TY_ID = 'R' ";
            cmdTran.CommandText = strSql;
            fnAddCompanyParam(cmdTran);
            long llngNo = 1;
            try
            {
                string strTrnrNo = Convert.ToString(cmdTran.ExecuteScalar());
                if (strTrnrNo != "")
                {

                    llngNo = Convert.ToInt64(strTrnrNo) + 1;
                    strSql = "update FO_TRN_TYPE set TRN_SNO= " + llngNo + " WHERE COMPANY_ID = " + crCompanyParam + " AND TRN_TY_ID = 'R' ";
                    cmdTran.CommandText = strSql;
                    cmdTran.ExecuteNonQuery();

                }
            }
            finally
            {
                // The parameter is removed even if a query throws, so the caller's command stays
                // reusable.
                fnRemoveCompanyParam(cmdTran);
            }

            return llngNo;
        }

    }

}
