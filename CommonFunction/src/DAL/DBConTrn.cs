/*
 * Runs a series of SQL Server queries inside one read-committed transaction, using a single shared
 * connection, transaction and command. OpenConnection must be called first: it opens the
 * connection, begins the transaction and binds both to the shared command. Each query method then
 * reuses that command by replacing its CommandText. CloseConnection ends the unit of work by
 * committing or rolling back. Query failures are rethrown as a plain Exception carrying the
 * message.
 */
using System;
using System.Data.SqlClient;
using System.Data;
namespace CommonFunction.DAL
{
    public class DBConTrn
    {
        public SqlConnection con;
        /// <summary>
        /// Created once and reused by every query method; only its text changes between calls, so
        /// calls on one instance must not overlap.
        /// </summary>
        public SqlCommand cmd = new SqlCommand();
        public SqlTransaction SqlTrans;
        public String Constr = "";
        public DBConTrn()
        {

        }
        public DBConTrn(string ConnString)
        {
            Constr = ConnString;
        }
        public SqlConnection OpenConnection()
        {
            // A new connection and transaction are made only when there is no live connection;
            // otherwise the existing ones are returned, so a second call does not start another
            // transaction.
            if ((con == null) || (con.State == System.Data.ConnectionState.Closed) || (con.State == System.Data.ConnectionState.Broken))
            {
                try
                {
                    con = new SqlConnection(Constr);
                    con.Open();
                    // Every command from here on belongs to this transaction, and nothing is saved
                    // until CloseConnection(true).
                    SqlTrans = con.BeginTransaction(IsolationLevel.ReadCommitted);
                    cmd.Connection = con;
                    cmd.Transaction = SqlTrans;
                }
                catch (Exception ex)
                {
                    // Only the message is carried over; the original exception type is not kept.
                    throw new Exception(ex.Message);
                }
            }
            return con;
        }

        /// <summary>
        /// true commits and false rolls back; either way the connection ends Closed, so a later
        /// OpenConnection builds a fresh connection and transaction.
        /// </summary>
        public void CloseConnection(bool flag)
        {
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
        public Decimal GetDecVal(string query)
        {
            try
            {
                Decimal val = 0;
                cmd.CommandText = query;
                // The query runs twice, once to test for DBNull and again to read the value. A
                // query returning no rows yields null, which passes this test and converts to 0.
                if (cmd.ExecuteScalar() != DBNull.Value)
                    val = Convert.ToDecimal(cmd.ExecuteScalar());
                return val;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
            }

        }
        public int GetIntVal(string query)
        {
            try
            {
                int val = 0;
                cmd.CommandText = query;
                if (cmd.ExecuteScalar() != DBNull.Value)
                {
                    val = Convert.ToInt32(cmd.ExecuteScalar());
                }
                return val;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
            }
        }
        public DataSet GetDataSet(string query)
        {
            try
            {
                cmd.CommandText = query;
                // The adapter uses the shared command, so the fill runs inside the open
                // transaction.
                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                adp.Fill(ds);
                return ds;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
            }
        }
        public DataRow GetDataRow(string query)
        {
            try
            {
                cmd.CommandText = query;
                // The reader is fully loaded and disposed before returning, so later commands on
                // the shared connection can run.
                SqlDataReader dr = cmd.ExecuteReader();
                DataTable dt = new DataTable();
                dt.Load(dr);
                dr.Dispose();
                // Only the first row is returned; an empty result gives null rather than throwing.
                if (dt.Rows.Count > 0)
                {
                    return dt.Rows[0];
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
            }
        }
        public DataTable GetDataTable(string query)
        {
            try
            {
                cmd.CommandText = query;
                SqlDataReader dr = cmd.ExecuteReader();
                DataTable dt = new DataTable();
                dt.Load(dr);
                dr.Dispose();
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
            }
        }
        public String ExecuteQry(String query)
        {
            try
            {
                cmd.CommandText = query;
                // Returns the affected-row count as text, for example "3" when three rows change.
                return Convert.ToString(cmd.ExecuteNonQuery());
            }
            catch (Exception ex)
            {
                // The query text is appended directly after the message with no separator.
                throw new Exception(ex.Message + query);
            }
            finally
            {
            }
        }
        public String GetStringVal(string query)
        {
            try
            {
                string val = "";
                cmd.CommandText = query;
                // A null result from an empty row set becomes "", the same as DBNull.
                if (cmd.ExecuteScalar() != DBNull.Value)
                    val = Convert.ToString(cmd.ExecuteScalar());
                return val;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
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
                string val = Convert.ToString(cmd.ExecuteScalar());
                // Null and DBNull both become "" and map to 0; otherwise the text is parsed, so
                // "42" gives 42, while non-integer text throws.
                int BillNo = (val != "") ? Convert.ToInt32(val) : 0;
                return BillNo;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
            }
        }
    }
}
