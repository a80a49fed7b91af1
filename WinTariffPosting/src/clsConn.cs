using System;
using System.Data.SqlClient;
using System.Data.OracleClient;

namespace WinTariffPosting
{
    public class clsConn
    {
        /// <summary>
        /// Runs Qry on the caller's command matching Db_Type and loads all returned rows into a new
        /// DataTable; the command needs an open connection, and its CommandText is overwritten.
        /// </summary>
        public System.Data.DataTable GetDT(string Db_Type, 
            string Qry, SqlConnection SqlCon, SqlCommand SqlCmd, 
            OracleConnection OrlCon, OracleCommand OrlCmd)
        {
            System.Data.SqlClient.SqlDataReader GDTSDR = null;
            System.Data.OracleClient.OracleDataReader GDTODR = null;
            System.Data.DataTable GETDT = new System.Data.DataTable();

            // "1" selects the SQL Server command; any other value, including null, selects the
            // Oracle command.
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = Qry;
                GDTSDR = SqlCmd.ExecuteReader();
                GETDT.Load(GDTSDR);
                // Load has read the reader to its end; closing it frees the connection for the
                // next command.
                GDTSDR.Close(); GDTSDR.Dispose(); GDTSDR = null;
            }
            else
            {
                OrlCmd.CommandText = Qry;
                GDTODR = OrlCmd.ExecuteReader();
                GETDT.Load(GDTODR);
                GDTODR.Close(); GDTODR.Dispose(); GDTODR = null;
            }
            return GETDT;
        }

        public string GetStr(string Db_Type,
            string Qry, SqlConnection SqlCon, SqlCommand SqlCmd,
            OracleConnection OrlCon, OracleCommand OrlCmd)
        {
            string GETSTR = "";


            if (Db_Type == "1")
            {
                SqlCmd.CommandText = Qry;
                // Convert.ToString gives an empty string when the query returns no row or a
                // database null.
                GETSTR = Convert.ToString(SqlCmd.ExecuteScalar());
            }
            else
            {
                OrlCmd.CommandText = Qry;
                GETSTR = Convert.ToString(OrlCmd.ExecuteScalar());
            }
            return GETSTR;
        }

        public int InsUpdDel(string Db_Type,
            string Qry, SqlConnection SqlCon, SqlCommand SqlCmd,
            OracleConnection OrlCon, OracleCommand OrlCmd)
        {
            int GETINT = 0;
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = Qry;
                // ExecuteNonQuery returns the rows affected by an insert, update or delete;
                // SqlClient returns -1 for other statements.
                GETINT = SqlCmd.ExecuteNonQuery();
            }
            else
            {
                OrlCmd.CommandText = Qry;
                GETINT = OrlCmd.ExecuteNonQuery();
            }

            return GETINT;
        }
    }
}
