/*
 * Holds one connection, one command and one local transaction that several queries share, so they
 * commit or roll back together. OpenConnection opens the connection, starts a ReadCommitted
 * transaction and binds both to the shared command. Each query method then sets only CommandText
 * on that command and runs it. CloseConnection(true) commits, CloseConnection(false) rolls back,
 * and both then close. Failures are rethrown as a plain Exception that carries only the original
 * message.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace WinINT100
{
    /// <summary>
    /// Summary description for DBConTrn.
    /// </summary>
    public class DBConTrn
    {
        //creates the connection object
        public SqlConnection con;
        //creates the transaction object
        public SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// OpenConnection starts this transaction and only CloseConnection ends it, so it stays
        /// pending across all query calls in between.
        /// </summary>
        public SqlTransaction SqlTrans;
        /// <summary>
        /// This must hold a connection string before OpenConnection runs, because the parameterless
        /// constructor leaves it empty.
        /// </summary>
        public string Constr = "";

        public DBConTrn()
        { }

        public DBConTrn(string ConnString)
        {
            Constr = ConnString;
        }

        //Open connection ...................//
        public SqlConnection OpenConnection()
        {
            // A new connection and transaction are made only when none exists or the old
            // connection is closed or broken. An open connection is returned as is, so a second
            // call keeps the current transaction instead of starting another.
            if (!(con != null && con.State != ConnectionState.Closed && con.State != ConnectionState.Broken))
            {
                try
                {
                    con = new SqlConnection(Constr);
                    con.Open();
                    //Start a local transaction.

                    SqlTrans = con.BeginTransaction(IsolationLevel.ReadCommitted);
                    //Must assign both transaction object and connection
                    // to Command object for a pending local transaction
                    cmd.Connection = con;
                    cmd.Transaction = SqlTrans;
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);

                }

            }
            return con;
        }

        //For close connection ...................//
        public void CloseConnection(bool flag)
        {
            // If OpenConnection never ran, con is null and nothing happens. Otherwise the flag
            // decides between commit and rollback before everything is released, and a later
            // OpenConnection sees a closed connection and starts a new transaction.
            if (con != null)
            {
                if (flag == true)
                    SqlTrans.Commit();
                else
                    SqlTrans.Rollback();

                SqlTrans.Dispose();
                cmd.Dispose();
                con.Close();
            }
        }
        //######################Returning Decimal Value#############################

        public decimal GetDecVal(string query)
        {
            try
            {
                decimal retVal = 0;
                cmd.CommandText = query;
                // A DBNull result leaves the value at 0, and a null result from an empty row set
                // passes the check and Convert.ToDecimal also turns it into 0.
                if (cmd.ExecuteScalar() != System.DBNull.Value)
                    retVal = Convert.ToDecimal(cmd.ExecuteScalar());

                return retVal;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
            }

        }




        //######################Returning Int Value#############################

        public int GetIntVal(string query)
        {
            try
            {
                int retVal = 0;
                cmd.CommandText = query;
                if (cmd.ExecuteScalar() != System.DBNull.Value)
                    retVal = Convert.ToInt32(cmd.ExecuteScalar());

                return retVal;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
            }

        }

        //######################Returning DataSet#############################

        public DataSet GetDataSet(string query)
        {
            //creating sqldataadapter object
            SqlDataAdapter da;
            DataSet ds;
            try
            {

                cmd.CommandText = query;
                // The adapter uses the shared command with its connection and transaction, and
                // because that connection is already open, Fill leaves it open afterwards.
                da = new SqlDataAdapter(cmd);
                ds = new DataSet();
                 da.Fill(ds);
                return ds;                                 
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
            }

        }

        //######################Returning Single Row#############################

        public DataRow GetDataRow(string query)
        {            
            try
            {
                cmd.CommandText = query;
                SqlDataReader rdr = cmd.ExecuteReader();
                DataTable dt = new DataTable();
                dt.Load(rdr);
                // The reader is disposed before returning, which frees the shared connection for
                // the next command on it.
                rdr.Dispose();

                // Only the first row of the result is returned, or null when the query returns no
                // rows.
                if (dt.Rows.Count != 0) {
                    return dt.Rows[0];
                } 
                return null;

            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
            }

        }


        //######################Returning Datatable#############################

        public DataTable GetDataTable(string query)
        {
            DataTable dt;
            try
            {
                cmd.CommandText = query;

                SqlDataReader rdr = cmd.ExecuteReader();
                dt = new DataTable();
                dt.Load(rdr);
                rdr.Dispose();

                return dt;

            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
            }

        }

        //######################Returning Affected Row Count#############################

        public string ExecuteQry(string query)
        {
            try
            {
				cmd.CommandText=query;
                // The affected-row count is returned as text, and for statements where SQL Server
                // reports no count the value is -1.
                return Convert.ToString(cmd.ExecuteNonQuery());
            }
            catch (Exception e)
            {
               
                throw new Exception(e.Message + query);
            }
            finally
            {
            }

        }


        //######################Returning String Value#############################

        public string GetStringVal(string query)
        {
            string retVal = "";
            try
            {
                cmd.CommandText = query;
                // DBNull gives an empty string, and any other value, including a number, becomes
                // its string form.
                if (cmd.ExecuteScalar() != System.DBNull.Value)
                    retVal = Convert.ToString(cmd.ExecuteScalar());

                return retVal;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
            }
        }

        public int ExecuteScalar(string query)
        {
            try
            {
                cmd.CommandText = query;
                string temp = Convert.ToString(cmd.ExecuteScalar());
                // Null and DBNull both become an empty string and map to 0. Any other result must
                // parse as an integer, so a result of 12.5 throws a FormatException, which is
                // rethrown as a plain Exception.
                int retVal = temp != "" ?  Convert.ToInt32(temp) : 0;  
                return retVal;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
            }

        }

    }
}
