/*
 * Runs SQL Server commands against a connection string fixed at construction. Each method opens
 * its own SqlConnection, runs one command, and disposes the connection before returning, so no
 * connection or transaction outlives a call. Read methods turn a scalar or a reader into a byte
 * array, string, number or DataTable, and the _PQ variants also bind named parameters from a
 * Hashtable. Write methods wrap their single statement in a transaction and report rows affected
 * as a string; they differ in how a failure reaches the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace ChannelManagerLib.DAL {

    public class DBCon {
        /// <summary>
        /// Set once by the constructor; each call builds a fresh connection from it, so the
        /// instance keeps nothing open between calls.
        /// </summary>
        string Connstr = string.Empty;
        public DBCon(string Connstring) {
            Connstr = Connstring;
        }

        #region "--------------------------Selection---------------------------"
        /// <summary>
        /// Returns the first column of the first row as a byte array. A database NULL gives null,
        /// and so does a query with no rows, because ExecuteScalar then yields null and the cast
        /// passes it through. Any non-binary value makes the cast throw InvalidCastException.
        /// </summary>
        public byte[] GetBytevalue(string Query) {
            byte[] result;
            using(var con = new SqlConnection(Connstr)) {
                using(var cmd = new SqlCommand()) {
                    con.Open();
                    cmd.Connection = con;
                    cmd.CommandText = Query;
                    var scalar = cmd.ExecuteScalar();
                    result = scalar == DBNull.Value ? null : (byte[])scalar;
                    cmd.Dispose();
                    con.Close();
                }
            }
            return result;
        }
        /// <summary>
        /// Convert.ToString maps both a missing row (null) and a database NULL to an empty string,
        /// so callers cannot tell either apart from a stored empty string.
        /// </summary>
        public string Getstringvalue(string Query) {
            string result="";
            using(var con = new SqlConnection(Connstr)) {
                using(var cmd = new SqlCommand()) {
                    con.Open();
                    cmd.Connection = con;
                    cmd.CommandText = Query;
                    result = Convert.ToString(cmd.ExecuteScalar());
                    cmd.Dispose();
                    con.Close();
                }
            }
            return result;
        }
        /// <summary>
        /// Loads the whole result, schema and rows, into a new DataTable; a query matching no rows
        /// still yields a table with its columns.
        /// </summary>
        public DataTable GetDatatable(string Query) {
            DataTable dt = new DataTable();
            using(var con = new SqlConnection(Connstr)) {
                using(var cmd = new SqlCommand()) {
                    con.Open();
                    cmd.Connection = con;
                    cmd.CommandText = Query;
                    var rdr = cmd.ExecuteReader();	
                    dt.Load(rdr);
                    cmd.Dispose();
                    con.Close();
                }
            }
            return dt;
    }
        public string Getstringvalue_PQ(string Query, Hashtable htWhere = null) {
            string result="";
            using(var con = new SqlConnection(Connstr)) {
                using(var cmd = new SqlCommand()) {
                    con.Open();
                    cmd.Connection = con;
                    cmd.CommandText = Query;
                    cmd.Prepare();
                    if(htWhere!=null && htWhere.Count!=0) {
                        foreach (DictionaryEntry kp in htWhere)
                        {
                            cmd.Parameters.AddWithValue("@" + kp.Key.ToString().Trim(), kp.Value == null ? DBNull.Value : kp.Value);
                        }
                    }
                    result = Convert.ToString(cmd.ExecuteScalar());
                    cmd.Dispose();
                    con.Close();
                }
            }
            return result;
        }
        /// <summary>
        /// Parameterised counterpart of GetDatatable; it binds htWhere entries the same way as
        /// Getstringvalue_PQ.
        /// </summary>
        public DataTable GetDatatable_PQ(string Query, Hashtable htWhere = null) {
            DataTable dt = new DataTable();
            using(var con = new SqlConnection(Connstr)) {
                using(var cmd = new SqlCommand()) {
                    con.Open();
                    cmd.Connection = con;
                    cmd.CommandText = Query;
                    if(htWhere!=null && htWhere.Count!=0) {
                        foreach (DictionaryEntry kp in htWhere)
                        {
                            cmd.Parameters.AddWithValue("@" + kp.Key.ToString().Trim(), kp.Value == null ? DBNull.Value : kp.Value);
                        }
                    }
                    var rdr = cmd.ExecuteReader();	
                    dt.Load(rdr);
                    cmd.Dispose();
                    con.Close();
                }
            }
            return dt;
    }
        /// <summary>
        /// Returns 0 when the scalar is a database NULL. It also returns 0 when no row comes back,
        /// since Convert.ToDecimal(null) is 0. Any failure surfaces as a plain Exception carrying
        /// only the original message.
        /// </summary>
        public decimal GetDecVal(string query) {
            try {
                decimal result = 0;
                using(var con = new SqlConnection(Connstr)) {
                    using(var cmd = new SqlCommand()) {
                        con.Open();
                        cmd.Connection = con;
                        cmd.CommandText = query;
                        if(cmd.ExecuteScalar() !=DBNull.Value)
                            result = Convert.ToDecimal(cmd.ExecuteScalar());
                        cmd.Dispose();
                        con.Close();
                        return result;
                    }
                }
            } catch(Exception ex) {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Convert.ToInt32 turns a missing row (null) into 0 but throws InvalidCastException for a
        /// database NULL, which GetIntVal checks for and this method does not.
        /// </summary>
        public int GetIntvalue(string Query) {
            int result=0;
            using(var con = new SqlConnection(Connstr)) {
                using(var cmd = new SqlCommand()) {
                    con.Open();
                    cmd.Connection = con;
                    cmd.CommandText = Query;
                    result = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                    con.Close();
                }
            }
            return result;
        }
        #endregion "--------------------------Selection---------------------------"
        #region "--------------------Insertion,Deletion And UPDATE-------------------"
        /// <summary>
        /// Returns the affected row count as a string, e.g. "3". On failure it rolls the
        /// transaction back and returns the exception text instead of throwing, so callers must
        /// check whether the result parses as a number.
        /// </summary>
        public string InsertValue(string Query) {
            int result=0;
            using(var con = new SqlConnection(Connstr)) {
                using(var cmd = new SqlCommand()) {
                    con.Open();
                    cmd.Connection = con;
                    // The command must carry the transaction begun on its connection, or SqlClient
                    // refuses to execute it.
                    SqlTransaction tran = con.BeginTransaction();
                    cmd.Transaction = tran;
                    try {
                        cmd.CommandText = Query;
                        result = cmd.ExecuteNonQuery();
                        tran.Commit();
                        cmd.Dispose();
                        con.Close();
                    } catch (Exception ex) {
                        tran.Rollback();
                        cmd.Dispose();
                        con.Close();
                        return ex.ToString();
                    }
                }
            }
            return Convert.ToString(result);
        }
        /// <summary>
        /// Same contract as InsertValue: the row count as a string on success, and after a rollback
        /// the exception text as the return value.
        /// </summary>
        public string DeleteValue(string Query) {
            int result=0;
            using(var con = new SqlConnection(Connstr)) {
                using(var cmd = new SqlCommand()) {
                    con.Open();
                    cmd.Connection = con;
                    SqlTransaction tran = con.BeginTransaction();
                    cmd.Transaction = tran;
                    try {
                        cmd.CommandText = Query;
                        result = cmd.ExecuteNonQuery();
                        tran.Commit();
                        cmd.Dispose();
                        con.Close();
                    } catch (Exception ex) {
                        tran.Rollback();
                        cmd.Dispose();
                        con.Close();
                        return ex.ToString();
                    }
                }
            }
            return Convert.ToString(result);
        }
        /// <summary>
        /// Builds the statement with Util.Update_Data from the table name, the Hashtable and the
        /// where text, then runs it in a transaction. Unlike InsertValue, a failure rolls back and
        /// rethrows, so a returned string is always a row count.
        /// </summary>
        public string UpdateValue(string tableNm, Hashtable hstable, string where) {
            int result=0;
            string Query="";
            using(var con = new SqlConnection(Connstr)) {
                using(var cmd = new SqlCommand()) {
                    con.Open();
                    cmd.Connection = con;
                    var tran = con.BeginTransaction();
                    cmd.Transaction = tran;
                    try {
                        // Because the statement is built inside the try, an exception from
                        // Util.Update_Data also rolls back the transaction already begun.
                        Query=Util.Update_Data(tableNm, hstable, where);
                        cmd.CommandText = Query;
                        result = cmd.ExecuteNonQuery();
                        tran.Commit();
                        cmd.Dispose();
                        con.Close();
                    } catch (Exception ex) {
                        tran.Rollback();
                        cmd.Dispose();
                        con.Close();
                        throw ex;
                    }
                }
            }
            return Convert.ToString(result);
        }
        /// <summary>
        /// Overload for a ready-made statement, with the same transaction handling and rethrow on
        /// failure as the Hashtable overload.
        /// </summary>
        public string UpdateValue(string sqlQry) {
            int result=0;
            using(var con = new SqlConnection(Connstr)) {
                using(var cmd = new SqlCommand()) {
                    con.Open();
                    cmd.Connection = con;
                    SqlTransaction tran = con.BeginTransaction();
                    cmd.Transaction = tran;
                    try {
                        cmd.CommandText = sqlQry;
                        result = cmd.ExecuteNonQuery();
                        tran.Commit();
                        cmd.Dispose();
                        con.Close();
                    } catch (Exception ex) {
                        tran.Rollback();
                        cmd.Dispose();
                        con.Close();
                        throw ex;
                    }
                }
            }
            return Convert.ToString(result);
        }
#endregion "--------------------Insertion,Deletion And UPDATE-------------------"
        /// <summary>
        /// Returns 0 for a database NULL as well as for no row. Errors are rethrown as a plain
        /// Exception holding only the message.
        /// </summary>
        public int GetIntVal(string query) {
            try {
                int result = 0;
                using(var con = new SqlConnection(Connstr)) {
                    using(var cmd = new SqlCommand()) {
                        con.Open();
                        cmd.Connection = con;
                        cmd.CommandText = query;
                        if(cmd.ExecuteScalar() !=DBNull.Value)
                            result = Convert.ToInt32(cmd.ExecuteScalar());
                        cmd.Dispose();
                        con.Close();
                    }
                }
                return result;
            } catch(Exception ex) {
                throw new Exception(ex.Message);
            } finally {

            }
        }
    }
}
