/*
 * Runs a query on a connection and command the caller supplies. Each method returns a scalar as
 * text, a row count as text, or a filled DataTable. Work is done only when Db_Type is "1"; any
 * other value gives an empty string or an empty table. The caller owns the connection and must
 * open it, and each call overwrites the CommandText and Connection of the command passed in.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using ChannelManagerLib.DAL;

namespace CommonFunction
{
    public class Conn
    {
        /// <summary>
        /// ExecuteScalar gives null when there are no rows, and Convert.ToString turns that into an
        /// empty string.
        /// </summary>
        public string GetStr(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, string Qry)
        { 
            string retStr="";
          
            if (Db_Type=="1")
            {
                SqlCmd.CommandText =Qry;
                SqlCmd.Connection = SqlCon;
                retStr = Convert.ToString(SqlCmd.ExecuteScalar());
            }
            else
            {

            }

            return retStr;
        }

        /// <summary>
        /// Returns the number of affected rows as text.
        /// </summary>
        public string ExecuteQry(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, string Qry)
        {
            string retStr = "";
            if (Db_Type == "1")
            {
                SqlCmd.CommandText = Qry;
                SqlCmd.Connection = SqlCon;
                retStr = Convert.ToString(SqlCmd.ExecuteNonQuery());
            }
            else
            {

            }
            return retStr;
        }

        /// <summary>
        /// Exceptions are caught, so a failed query returns the table empty or as far as it was
        /// loaded.
        /// </summary>
        public DataTable GetDataTable(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, string Qry)
        { 
            DataTable dtbl = new DataTable();
           try
            {
                if (Db_Type == "1")
                {
                    SqlCmd.CommandText = Qry;
                    SqlCmd.Connection = SqlCon;
                    SqlDataReader read = SqlCmd.ExecuteReader();
                    dtbl.Load(read);
                    read.Dispose();
                }
                else
                {

                }
           }
            catch(Exception e)
            {
            }
            return dtbl;
            
        }
    }
}
