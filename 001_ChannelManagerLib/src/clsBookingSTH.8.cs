using System;
using System.Data.SqlClient;
using System.Security;

namespace ChannelManagerLib
{
    public partial class clsBookingSTH
    {
        #region Forign Functions

        private long fnGetNewFOEventNo(SqlCommand cmdTran)
        {

            String strSql;

            long flubId = 1;

            strSql = " SELECT TRN_SNO FROM FO_TRN_TYPE  WHERE  COMPANY_ID = @COMPANY_ID AND TRN_TY_ID = 'F' ";

            cmdTran.Parameters.AddWithValue("@COMPANY_ID", (object)crCompanyID ?? DBNull.Value);
            cmdTran.CommandText = strSql;
            // A missing row or a NULL counter reads as an empty string, so the method returns 1
            // without writing any counter row.
            String vStart = Convert.ToString(cmdTran.ExecuteScalar()).Trim();
            if (vStart != "")
            {
                // The number handed out is also the value stored. For example, a stored 41 returns
                // 42 and writes 42.
                flubId = Convert.ToInt64(vStart) + 1;
                strSql = "UPDATE FO_TRN_TYPE SET TRN_SNO=" + flubId + " WHERE COMPANY_ID = @COMPANY_ID AND TRN_TY_ID = 'F' ";
                cmdTran.CommandText = strSql;
                cmdTran.ExecuteNonQuery();

            }
            // The command is reused by the caller, so the parameter is removed here; a second
            // AddWithValue of the same name would fail.
            cmdTran.Parameters.RemoveAt("@COMPANY_ID");
            return flubId;
        }

        private long fnGetNewFOEventNo(string strUpdRes, SqlCommand cmdTran)
        {

            String strSql;

            long flubId = 1;

            strSql = " SELECT TRN_SNO FROM FO_TRN_TYPE  WHERE  COMPANY_ID = @COMPANY_ID AND TRN_TY_ID = 'F' ";

            cmdTran.Parameters.AddWithValue("@COMPANY_ID", (object)crCompanyID ?? DBNull.Value);
            cmdTran.CommandText = strSql;
            String vStart = Convert.ToString(cmdTran.ExecuteScalar()).Trim();
            if (vStart != "")
            {
                // Only "False" advances the counter. "True" returns the stored value unchanged,
                // and any other text returns 1.
                if (strUpdRes.Trim() == "False")
                {
                    flubId = Convert.ToInt64(vStart) + 1;
                    strSql = "UPDATE FO_TRN_TYPE SET TRN_SNO=" + flubId + " WHERE COMPANY_ID = @COMPANY_ID AND TRN_TY_ID = 'F' ";
                    cmdTran.CommandText = strSql;
                    cmdTran.ExecuteNonQuery();
                }
                else if (strUpdRes.Trim() == "True")
                    flubId = Convert.ToInt64(vStart);

            }
            cmdTran.Parameters.RemoveAt("@COMPANY_ID");

            return flubId;
        }

        private long fnGetNewFOReserveNo(SqlCommand cmdTran)
        {

            String strSql = string.Empty;

            strSql = " SELECT TRN_SNO FROM FO_TRN_TYPE WHERE COMPANY_ID = @COMPANY_ID AND TRN_TY_ID = 'R' ";

            cmdTran.Parameters.AddWithValue("@COMPANY_ID", (object)crCompanyID ?? DBNull.Value);
            cmdTran.CommandText = strSql;

            // Unlike the event counter, this value is not trimmed before the empty check.
            String vStart = Convert.ToString(cmdTran.ExecuteScalar());

            long flubId = 1;
            if (vStart != "")
            {
                flubId = Convert.ToInt64(vStart) + 1;
                strSql = "update FO_TRN_TYPE set TRN_SNO= " + flubId + " WHERE COMPANY_ID = @COMPANY_ID AND TRN_TY_ID = 'R' ";
                cmdTran.CommandText = strSql;
                cmdTran.ExecuteNonQuery();
            }
            cmdTran.Parameters.RemoveAt("@COMPANY_ID");

            return flubId;
        }

        private string fnGetCountryID(SqlCommand sCmd)
        {
            crSql = "SELECT COUNTRY_ID FROM MST_COMPANY WHERE COMPANY_ID=@COMPANY_ID";
            sCmd.Parameters.AddWithValue("@COMPANY_ID", (object)crCompanyID ?? DBNull.Value);
            sCmd.CommandText = crSql;
            // When the company has no row, ExecuteScalar returns null and ToString throws.
            string vRetVal = sCmd.ExecuteScalar().ToString();
            // This removal is skipped when the query throws, leaving the parameter on the command.
            sCmd.Parameters.RemoveAt("@COMPANY_ID");

            return vRetVal;
        }

        #endregion
    }

}
