using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Globalization;

namespace ChannelManagerLib.DAL
{
    public class DBConTrn
    {
        public SqlConnection con;
        public SqlCommand cmd = new SqlCommand();
        public SqlTransaction SqlTrans;
        public string Constr = "";

        public DBConTrn(){}

        public DBConTrn(string ConnString)
        {
            Constr = ConnString;
        }

       public SqlConnection OpenConnection()
        {
            // A new connection and a new transaction are created only when none exists or the
            // current one is closed or broken. Calling this again on an open connection returns
            // the same connection and keeps the transaction that is already running.
            if (con == null || con.State == ConnectionState.Closed || con.State == ConnectionState.Broken)
            {
                try
                {
                    con = new SqlConnection(Constr);
                    con.Open();
                    // Every later call that uses cmd runs inside this ReadCommitted transaction.
                    // Nothing becomes permanent until CloseConnection(true) commits it.
                    SqlTrans = con.BeginTransaction(IsolationLevel.ReadCommitted);
                    cmd.Connection = con;
                    cmd.Transaction = SqlTrans;
                }
                catch (Exception ex)
                {
                    // Only the message is kept. The original exception type and stack trace are
                    // lost, and the same pattern is used throughout this class.
                    throw new Exception(ex.Message);
                }
            }
            return con;
        }

        public void CloseConnection(bool flag)
        {
            if (con != null)
            {
                // Passing true commits the transaction and false rolls it back. This assumes
                // OpenConnection created SqlTrans. If con was set some other way and SqlTrans is
                // null, this line throws.
                if (flag) SqlTrans.Commit();
                else SqlTrans.Rollback();

                SqlTrans.Dispose();
                cmd.Dispose();
                // cmd is disposed here but is still held in the field. A later OpenConnection
                // reattaches that same command object to the new connection.
                con.Close();
            }
        }
         
        //starts here--update command
        //These are for saving images with from the local db
        public string ExecProcedurebyte(string Query, string strSiteId, string v_student_id, string MaxId, byte[] studImg)
        {
             string pId;
            try
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = Query;
                cmd.Parameters.Clear();

                cmd.Parameters.AddWithValue("@SITE_ID", strSiteId);
                cmd.Parameters.AddWithValue("@STUDENT_ID", v_student_id);
                cmd.Parameters.AddWithValue("@IMG_SNO", MaxId);
                // The image travels as SqlDbType.Image. A null array is sent as DBNull, so the
                // query text can store NULL. The query must use exactly these four parameter
                // names.
                cmd.Parameters.AddWithValue("@STUDENT_IMG", (studImg == null) ? (object)DBNull.Value : (object)studImg).SqlDbType = System.Data.SqlDbType.Image;
                // This returns the affected row count as a string, for example "1".
                pId = Convert.ToString(cmd.ExecuteNonQuery());
            }
            catch (Exception exc_imgsave)
            {
                throw new Exception(exc_imgsave.Message);
            }
            finally
            {
                cmd.CommandType = CommandType.Text;
            }
            return pId;
        }

        //These are for updating images with from the local db
        public string UpdateProcedurebyte(string Query, string Compid, string GuestID, byte[] studImg,int id)
        {
            string pId;
            try
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = Query;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@COMPANY_ID", Compid);
                cmd.Parameters.AddWithValue("@GUEST_ID", GuestID);
                // @TEMP_ID gets the same value as @GUEST_ID. Only one image parameter is added,
                // chosen by id: 1 adds @DD_IND, 2 adds @EE_IND, 3 adds @MAIL_ATTACH_IMG. For any
                // other id no image parameter is added.
                cmd.Parameters.AddWithValue("@TEMP_ID", GuestID);
                if (id==1)
                cmd.Parameters.AddWithValue("@DD_IND", (studImg == null) ? (object)DBNull.Value : (object)studImg).SqlDbType = System.Data.SqlDbType.Image;
                else if (id == 2)
                cmd.Parameters.AddWithValue("@EE_IND", (studImg == null) ? (object)DBNull.Value : (object)studImg).SqlDbType = System.Data.SqlDbType.Image;
                else if (id == 3)
                cmd.Parameters.AddWithValue("@MAIL_ATTACH_IMG", (studImg == null) ? (object)DBNull.Value : (object)studImg).SqlDbType = System.Data.SqlDbType.Image;
                pId = Convert.ToString(cmd.ExecuteNonQuery());
            }
            catch (Exception exc_imgsave)
            {
                throw new Exception(exc_imgsave.Message);
            }
            finally
            {
                cmd.CommandType = CommandType.Text;
            }
            return pId;
        }
        //ends here--update command


        //updated 2014-03-24
        public string Update_Data_PQ(string strTableName, Hashtable htParam, Hashtable hWhere = null)
        {
            try
            {
                string strParams = "", strWhere = "";
                cmd.Parameters.Clear();
                //updates the current value in the condition
                foreach (DictionaryEntry x in htParam)
                {
                    // Every '#' is removed from the key, so type hints are not read here. For
                    // example, "INT#AGE" becomes the column INTAGE. Null values are sent as
                    // DBNull, so the column is set to NULL.
                    cmd.Parameters.AddWithValue("@" + (x.Key.ToString().Replace("#", "").Trim()), (x.Value == null) ? DBNull.Value : x.Value);

                    if (strParams == "")
                        strParams = (x.Key.ToString().Replace("#", "").Trim() + "=@" + x.Key.ToString().Replace("#", "").Trim());
                    else
                        strParams = (strParams + "," + (x.Key.ToString().Replace("#", "").Trim() + "=@" + x.Key.ToString().Replace("#", "").Trim()));
                }
                // When hWhere is null or empty, strWhere stays empty and the command text ends in
                // "WHERE", which the server rejects. So in practice this method needs at least one
                // condition.
                if (hWhere != null && hWhere.Count!=0)
                {
                    foreach (DictionaryEntry key in hWhere)
                    {
                        // A key that appears in both htParam and hWhere would add the same
                        // parameter name twice, which SQL Server rejects.
                        cmd.Parameters.AddWithValue("@" + (key.Key.ToString().Replace("#", "").Trim()), (key.Value == null) ? DBNull.Value : key.Value);
                        
                        if (strWhere == "")
                            strWhere = "  " + (key.Key.ToString().Replace("#", "").Trim() + "=@" + key.Key.ToString().Replace("#", "").Trim());
                        else
                            strWhere = (strWhere + " AND " + (key.Key.ToString().Replace("#", "").Trim() + "=@" + key.Key.ToString().Replace("#", "").Trim()));
                    }
                }
                // The table name and column names are joined into the SQL text without quoting.
                // Only the values are sent as parameters.
                cmd.CommandText = "UPDATE " + strTableName + " SET " + (strParams) + " WHERE" + (strWhere);
                return Convert.ToString(cmd.ExecuteNonQuery());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        //used to update data using an external command
        public string Update_Data_Using(string strTableName, Hashtable htParam, Hashtable hWhere = null,SqlCommand sqlcmd = null)
        {
            try
            {
                string strParams = "", strWhere = "";
                // sqlcmd must be supplied and already bound to a connection, and to a transaction
                // if it needs one. The default of null makes this line throw.
                sqlcmd.Parameters.Clear();
                //updates the current value in the condition
                foreach (DictionaryEntry x in htParam)
                {
                    sqlcmd.Parameters.AddWithValue("@" + (x.Key.ToString().Replace("#", "").Trim()), (x.Value == null) ? DBNull.Value : x.Value);

                    if (strParams == "")
                        strParams = (x.Key.ToString().Replace("#", "").Trim() + "=@" + x.Key.ToString().Replace("#", "").Trim());
                    else
                        strParams = (strParams + "," + (x.Key.ToString().Replace("#", "").Trim() + "=@" + x.Key.ToString().Replace("#", "").Trim()));
                }
                if (hWhere != null && hWhere.Count != 0)
                {
                    foreach (DictionaryEntry key in hWhere)
                    {
                        sqlcmd.Parameters.AddWithValue("@" + (key.Key.ToString().Replace("#", "").Trim()), (key.Value == null) ? DBNull.Value : key.Value);

                        if (strWhere == "")
                            strWhere = "  " + (key.Key.ToString().Replace("#", "").Trim() + "=@" + key.Key.ToString().Replace("#", "").Trim());
                        else
                            strWhere = (strWhere + " AND " + (key.Key.ToString().Replace("#", "").Trim() + "=@" + key.Key.ToString().Replace("#", "").Trim()));
                    }
                }
                sqlcmd.CommandText = "UPDATE " + strTableName + " SET " + (strParams) + " WHERE" + (strWhere);
                return Convert.ToString(sqlcmd.ExecuteNonQuery());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        //updated 2014-03-24
        public string Insert_Data_PQ(string strTableName, Hashtable htParam)
        {
            try
            {
                string strParams = "", strDef = "";
                cmd.Parameters.Clear();

                foreach (DictionaryEntry x in htParam)
                {
                    // Entries with a null value are skipped, so those columns take their database
                    // default instead of NULL. If every value is null, the column list is empty
                    // and the insert text is invalid.
                    if (x.Value != null)
                    {
                        // Parameters.Add(string, object) adds the value directly and infers its
                        // type from it.
                        cmd.Parameters.Add("@" + (x.Key.ToString().Replace("#", "").Trim()), x.Value);
                        if (strParams == "")
                            strParams = "@" + (x.Key.ToString().Replace("#", "").Trim());
                        else
                            strParams = (strParams + ",@" + (x.Key.ToString().Replace("#", "").Trim()));

                        if (strDef == "")
                            strDef = (x.Key.ToString().Replace("#", "").Trim());
                        else
                            strDef = (strDef + "," + (x.Key.ToString().Replace("#", "").Trim()));
                    }
                }
                cmd.CommandText = ("insert into " + (strTableName + ("(" + strDef + ") values(" + (strParams + ")"))));
                return Convert.ToString(cmd.ExecuteNonQuery());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        //used to insert data using a parsed command object
        public string Insert_Data_Using(string strTableName, Hashtable htParam,SqlCommand sqlcmd = null)
        {
            try
            {
                string strParams = "", strDef = "";
                // sqlcmd must not be null. The caller chooses its connection and transaction.
                sqlcmd.Parameters.Clear();

                foreach (DictionaryEntry x in htParam)
                {
                    if (x.Value != null)
                    {
                        sqlcmd.Parameters.Add("@" + (x.Key.ToString().Replace("#", "").Trim()), x.Value);
                        if (strParams == "")
                            strParams = "@" + (x.Key.ToString().Replace("#", "").Trim());
                        else
                            strParams = (strParams + ",@" + (x.Key.ToString().Replace("#", "").Trim()));

                        if (strDef == "")
                            strDef = (x.Key.ToString().Replace("#", "").Trim());
                        else
                            strDef = (strDef + "," + (x.Key.ToString().Replace("#", "").Trim()));
                    }
                }
                sqlcmd.CommandText = ("insert into " + (strTableName + ("(" + strDef + ") values(" + (strParams + ")"))));
                return Convert.ToString(sqlcmd.ExecuteNonQuery());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public decimal GetDecVal(string query)
        {
            try
            {
                decimal decVal = 0;
                cmd.CommandText = query;
                // ExecuteScalar runs twice, so the query executes twice within the transaction. A
                // query with side effects acts twice, and the two results could differ. When there
                // are no rows, the result is null rather than DBNull, and Convert turns null into
                // 0.
                if (cmd.ExecuteScalar() != DBNull.Value)
                    decVal = Convert.ToDecimal(cmd.ExecuteScalar());
                return decVal;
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
                int intVal = 0;
                cmd.CommandText = query;
                // As in GetDecVal, the query runs twice. Both an empty result and a NULL value
                // give 0.
                if (cmd.ExecuteScalar() != DBNull.Value)
                    intVal = Convert.ToInt32(cmd.ExecuteScalar());
                return intVal;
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
                // The adapter reuses cmd, including its connection, its transaction and any
                // parameters left over from earlier calls.
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                da.Fill(ds);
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
                SqlDataReader dr = cmd.ExecuteReader();
                DataTable dt = new DataTable();
                // Load consumes the reader. Disposing it afterwards frees the connection for the
                // next command, since a connection allows only one open reader at a time.
                dt.Load(dr);
                dr.Dispose();
                if (dt.Rows.Count != 0)
                {
                    return dt.Rows[0];
                }
                // When there are no rows this returns null. Otherwise it returns the first row,
                // which still belongs to a DataTable held inside this method.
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

        public DataTable GetDataTable_PQ(string query, Hashtable htWhere = null)
        {
            try
            {
                // Parameters are cleared first, so nothing from an earlier call on cmd stays
                // attached. Keys go in as they are, with
                // only Trim and no '#' handling.
                cmd.Parameters.Clear();
                cmd.CommandText = query;
                //Where params
                if (htWhere != null && htWhere.Count != 0)
                {
                    foreach (DictionaryEntry key in htWhere)
                    {
                        cmd.Parameters.AddWithValue("@" + (key.Key.ToString().Trim()), (key.Value == null) ? DBNull.Value : key.Value);
                    }
                }
                // The reader is not disposed here. Load reads it to the end, and the shared
                // connection needs it closed before the next command runs.
                SqlDataReader dr = cmd.ExecuteReader();
                DataTable dt = new DataTable();
                dt.Load(dr);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public DataTable GetDataTable_Using(string query, Hashtable htWhere = null,SqlCommand sqlcmd = null)
        {
            try
            {
                sqlcmd.Parameters.Clear();
                sqlcmd.CommandText = query;
                //Where params
                if (htWhere != null && htWhere.Count != 0)
                {
                    foreach (DictionaryEntry key in htWhere)
                    {
                        sqlcmd.Parameters.AddWithValue("@" + (key.Key.ToString().Trim()), (key.Value == null) ? DBNull.Value : key.Value);
                    }
                }
                // This reader is also left undisposed after Load.
                SqlDataReader dr = sqlcmd.ExecuteReader();
                DataTable dt = new DataTable();
                dt.Load(dr);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }


        public string ExecuteQry(string query)
        {
            try
            {
                cmd.CommandText = query;
                return Convert.ToString(cmd.ExecuteNonQuery());
            }
            catch (Exception ex)
            {
                // The query text is added directly to the end of the message, with no separator.
                throw new Exception(ex.Message + query);
            }
            finally
            {
            }
        }

        public string ExecuteQry_Using(string query, Hashtable htWhere, SqlCommand Sqlcmd)
        {

            string strExec = "";
            try
            {
                Sqlcmd.Parameters.Clear();
                //Where params
                if (htWhere != null && htWhere.Count != 0)
                {
                    foreach (DictionaryEntry key in htWhere)
                    {
                        Sqlcmd.Parameters.AddWithValue("@" + (key.Key.ToString().Trim()), (key.Value == null) ? DBNull.Value : key.Value);
                    }
                }
                Sqlcmd.CommandText = query;
                strExec = Convert.ToString(Sqlcmd.ExecuteNonQuery());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + query);
            }
            finally
            {
            }
            return strExec;
        }

        public string GetStringVal(string query)
        {
            try
            {
                string strVal = "";
                cmd.CommandText = query;
                // The query runs twice here, as in GetIntVal. Both a NULL value and no rows give
                // "".
                if (cmd.ExecuteScalar() != DBNull.Value)
                    strVal = Convert.ToString(cmd.ExecuteScalar());
                return strVal;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
            }
        }

        public string GetStringVal_PQ(string query, Hashtable htWhere = null)
        {
            try
            {
                string strVal = "";
                // Parameters are cleared, so parameters from earlier calls on cmd do not remain. A
                // null result and a DBNull result both come back as "".
                cmd.Parameters.Clear();
                cmd.CommandText = query;
                //Where params
                if (htWhere != null && htWhere.Count != 0)
                {
                    foreach (DictionaryEntry key in htWhere)
                    {
                        cmd.Parameters.AddWithValue("@" + (key.Key.ToString().Trim()), (key.Value == null) ? DBNull.Value : key.Value);
                    }
                }
                strVal = Convert.ToString(cmd.ExecuteScalar());

                return strVal;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public string GetStringVal_Using(string query, Hashtable htWhere = null,SqlCommand sqlcmd = null)
        {
            try
            {
                string strVal = "";
                sqlcmd.Parameters.Clear();
                sqlcmd.CommandText = query;
                //Where params
                if (htWhere != null && htWhere.Count != 0)
                {
                    foreach (DictionaryEntry key in htWhere)
                    {
                        sqlcmd.Parameters.AddWithValue("@" + (key.Key.ToString().Trim()), (key.Value == null) ? DBNull.Value : key.Value);
                    }
                }
                strVal = Convert.ToString(sqlcmd.ExecuteScalar());

                return strVal;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public int ExecuteScalar(string query)
        {
            try
            {
                cmd.CommandText = query;
                string val = Convert.ToString(cmd.ExecuteScalar());
                // An empty result (null or DBNull) gives 0. Otherwise the text must parse as an
                // Int32, so a result like "1.5" throws.
                int iVal = (val != "") ? Convert.ToInt32(val) : 0;
                return iVal;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
            }
        }

        //added on 2016-09-08 for getting value from a table with where condition
        public DataTable fnGetDatatable_PQ(string Query, SqlCommand scmd, Hashtable htWhere = null)
        {
            try
            {
                DataTable tblData = new DataTable();

                // From here on, keys may carry type hints such as "INT#ID". fnRetColumnName splits
                // each key into a parameter name and a type.
                scmd.CommandType = CommandType.Text;
                scmd.CommandText = Query;
                scmd.Parameters.Clear();
                //where part
                //for parameterized query
                if (htWhere != null && htWhere.Count != 0)
                {
                    foreach (DictionaryEntry key in htWhere)
                    {
                        //now create a context for the new parameter along with the datatype
                        SqlDbType DataType;
                        string strColumnName = fnRetColumnName(key.Key.ToString(), out DataType);
                        string ParamName = "@" + strColumnName;
                        //create a parameter for a command
                        SqlParameter sqlParam = new SqlParameter(ParamName, DataType);
                        //add the parameter
                        scmd.Parameters.Add(sqlParam);
                        //set other parameter properties like size, precision, scale etc.
                        SetSqlParameterProperties(sqlParam, key.Value);
                        //set the value for the corresponsing  parameter
                        scmd.Parameters[ParamName].Value = (key.Value == null) ? DBNull.Value : key.Value;
                    }
                }

                SqlDataReader dr = scmd.ExecuteReader();
                tblData.Load(dr);
                dr.Dispose();

                return tblData;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        //added on 2016-09-08 for getting value from a table with where condition
        public string fnGetstringvalue_PQ(string Query, SqlCommand scmd, Hashtable htWhere = null)
        {
            try
            {
                string strVal = "";

                // This line sets cmd.CommandType, not scmd.CommandType. scmd keeps whatever
                // CommandType it already had.
                cmd.CommandType = CommandType.Text;
                scmd.CommandText = Query;
                scmd.Parameters.Clear();
                //where part
                //for parameterized query
                if (htWhere != null && htWhere.Count != 0)
                {
                    foreach (DictionaryEntry key in htWhere)
                    {
                        //now create a context for the new parameter along with the datatype
                        SqlDbType DataType;
                        string strColumnName = fnRetColumnName(key.Key.ToString(), out DataType);
                        string ParamName = "@" + strColumnName;
                        //create a parameter for a command
                        SqlParameter sqlParam = new SqlParameter(ParamName, DataType);
                        //add the parameter
                        scmd.Parameters.Add(sqlParam);
                        //set other parameter properties like size, precision, scale etc.
                        SetSqlParameterProperties(sqlParam, key.Value);
                        //set the value for the corresponsing  parameter
                        scmd.Parameters[ParamName].Value = (key.Value == null) ? DBNull.Value : key.Value;
                    }
                }
                strVal = Convert.ToString(scmd.ExecuteScalar());
                //return the determined value
                return strVal;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        //added on 2016-09-08 for updating data in a table
        public string fnUpdate_Data_PQ(string strTableName, Hashtable htParam, SqlCommand scmd, Hashtable hWhere = null)
        {
            try
            {

                scmd.Parameters.Clear();
                // This affects cmd, not scmd. If hWhere is null or empty, no WHERE clause is added
                // and the update applies to every row in the table.
                cmd.CommandType = CommandType.Text;

                var Columnlist = new System.Collections.Generic.List<string>();
                var Wherelist = new System.Collections.Generic.List<string>();
                foreach (DictionaryEntry key in htParam)
                {
                    //now create a context for the new parameter along with the datatype
                    SqlDbType DataType;
                    string strColumnName = fnRetColumnName(key.Key.ToString(), out DataType);
                    string ParamName = "@" + strColumnName;
                    //create a parameter for a command
                    SqlParameter sqlParam = new SqlParameter(ParamName, DataType);
                    //add the parameter
                    scmd.Parameters.Add(sqlParam);
                    //set other parameter properties like size, precision, scale etc.
                    SetSqlParameterProperties(sqlParam, key.Value);
                    //set the value for the corresponsing  parameter
                    scmd.Parameters[ParamName].Value = (key.Value == null) ? DBNull.Value : key.Value;
                    //saves the current column name which has to be updated
                    Columnlist.Add(strColumnName + " = " + ParamName);
                }

                //now to the where params using PQ
                //first if the hashtable contains some values
                if (hWhere != null)
                {
                    foreach (DictionaryEntry key in hWhere)
                    {
                        //now create a context for the new parameter along with the datatype
                        SqlDbType DataType;
                        string strColumnName = fnRetColumnName(key.Key.ToString(), out DataType);
                        string ParamName = "@" + strColumnName;
                        //create a parameter for a command
                        SqlParameter sqlParam = new SqlParameter(ParamName, DataType);
                        //add the parameter
                        scmd.Parameters.Add(sqlParam);
                        //set other parameter properties like size, precision, scale etc.
                        SetSqlParameterProperties(sqlParam, key.Value);
                        //set the value for the corresponsing  parameter
                        scmd.Parameters[ParamName].Value = (key.Value == null) ? DBNull.Value : key.Value;
                        //saves the current column name which has to be updated
                        Wherelist.Add(strColumnName + " = " + ParamName);
                    }
                }


                //set the command text
                scmd.CommandText = "UPDATE " + strTableName + " SET " + string.Join(", ", Columnlist);

                // Only entries from hWhere go into the WHERE clause, always joined with AND.
                if (Wherelist.Count > 0)
                {
                    scmd.CommandText += " WHERE " + string.Join(" AND ", Wherelist);
                }
                return Convert.ToString(scmd.ExecuteNonQuery());
            }
            catch (Exception ex)
            {
                // The message includes the command text, which also holds the table and column
                // names.
                throw new Exception("Error: " + ex.Message + ". Command: " + scmd.CommandText);
            }
        }

        //resolved all the conversion issues
        public string fnInsert_Data_PQ(string strTableName, Hashtable htParam, SqlCommand scmd)
        {
            try
            {
                scmd.Parameters.Clear();
                cmd.CommandType = CommandType.Text;

                var Columnlist = new System.Collections.Generic.List<string>();
                var Valuelist = new System.Collections.Generic.List<string>();

                foreach (DictionaryEntry key in htParam)
                {
                    // Null values are skipped, so those columns take their database defaults. The
                    // null check inside the loop below can never be true.
                    if (key.Value != null)
                    {
                        //now create a context for the new parameter along with the datatype
                        SqlDbType DataType;
                        string strColumnName = fnRetColumnName(key.Key.ToString(), out DataType);
                        string ParamName = "@" + strColumnName;
                        //create a parameter for a command
                        SqlParameter sqlParam = new SqlParameter(ParamName, DataType);
                        //add the parameter
                        scmd.Parameters.Add(sqlParam);
                        //set other parameter properties like size, precision, scale etc.
                        SetSqlParameterProperties(sqlParam, key.Value);
                        //set the value for the corresponsing  parameter
                        scmd.Parameters[ParamName].Value = (key.Value == null) ? DBNull.Value : key.Value;
                        //saves the current column name which is to be inserted
                        Columnlist.Add(strColumnName);
                        //saves the current value which is to be inserted
                        Valuelist.Add(ParamName);
                    }
                }

                //prepare the command text
                scmd.CommandText = "INSERT INTO " + strTableName + " (" + string.Join(", ", Columnlist) + ") VALUES (" + string.Join(", ", Valuelist) + ")";
                return Convert.ToString(scmd.ExecuteNonQuery());
            }
            catch (Exception ex)
            {
                throw new Exception("Error: " + ex.Message + ". Command: " + scmd.CommandText);
            }
        }

        //executes an update query for parameterized query
        public string fnExecuteQry_PQ(string query, Hashtable htParam, SqlCommand scmd)
        {
            try
            {
                scmd.Parameters.Clear();

                scmd.CommandType = CommandType.Text;
                foreach (DictionaryEntry key in htParam)
                {
                    //now create a context for the new parameter along with the datatype
                    SqlDbType DataType;
                    // Every entry is bound as a parameter, even one the query text never mentions.
                    // Parameter names come from the text after '#'.
                    string strColumnName = fnRetColumnName(key.Key.ToString(), out DataType);
                    string ParamName = "@" + strColumnName;
                    //create a parameter for a command
                    SqlParameter sqlParam = new SqlParameter(ParamName, DataType);
                    //add the parameter
                    scmd.Parameters.Add(sqlParam);
                    //set other parameter properties like size, precision, scale etc.
                    SetSqlParameterProperties(sqlParam, key.Value);
                    //set the value for the corresponsing  parameter
                    scmd.Parameters[ParamName].Value = (key.Value == null) ? DBNull.Value : key.Value;
                }

                //set the command text
                scmd.CommandText = query;

                //execute the command
                int result = scmd.ExecuteNonQuery();
                return result.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("Error: " + ex.Message + " | Query: " + query);
            }
        }

        //method for getting an integer value from the db
        public int fnGetIntVal_PQ(string query, SqlCommand scmd, Hashtable htWhere = null)
        {
            try
            {
                int intVal = 0;
                cmd.CommandType = CommandType.Text;
                scmd.CommandText = query;
                scmd.Parameters.Clear();
                //where part
                //for parameterized query
                if (htWhere != null && htWhere.Count != 0)
                {
                    foreach (DictionaryEntry key in htWhere)
                    {
                        //now create a context for the new parameter along with the datatype
                        SqlDbType DataType;
                        string strColumnName = fnRetColumnName(key.Key.ToString(), out DataType);
                        string ParamName = "@" + strColumnName;
                        //create a parameter for a command
                        SqlParameter sqlParam = new SqlParameter(ParamName, DataType);
                        //add the parameter
                        scmd.Parameters.Add(sqlParam);
                        //set other parameter properties like size, precision, scale etc.
                        SetSqlParameterProperties(sqlParam, key.Value);
                        //set the value for the corresponsing  parameter
                        scmd.Parameters[ParamName].Value = (key.Value == null) ? DBNull.Value : key.Value;
                    }
                }
                // The query runs twice here, as in GetIntVal. A null result from no rows converts
                // to 0.
                if (scmd.ExecuteScalar() != DBNull.Value)
                    intVal = Convert.ToInt32(scmd.ExecuteScalar());
                //return the determined value
                return intVal;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        //added on 2017-11-15 for supplied command execution
        public DataTable fnGetDatatable_PQT(string Query, SqlConnection scon, SqlTransaction stran = null, Hashtable htWhere = null)
        {
            // A new command is created for each call. It is bound to the given connection and,
            // when supplied, to its transaction. The using block and the finally block both
            // dispose it, and disposing twice does no harm.
            using (SqlCommand scmdf = new SqlCommand())
            {
                try
                {                    
                    scmdf.Connection = scon;
                    // If scon has a pending transaction, SqlClient requires stran to be passed;
                    // without it the command fails.
                    if (stran != null)
                        scmdf.Transaction = stran;
                    DataTable tblData = new DataTable();                    
                    scmdf.CommandText = Query;
                    //where part
                    //for parameterized query
                    if (htWhere != null && htWhere.Count != 0)
                    {
                        foreach (DictionaryEntry key in htWhere)
                        {
                            //now create a context for the new parameter along with the datatype
                            SqlDbType DataType;
                            string strColumnName = fnRetColumnName(key.Key.ToString(), out DataType);
                            string ParamName = "@" + strColumnName;
                            //create a parameter for a command
                            SqlParameter sqlParam = new SqlParameter(ParamName, DataType);
                            //add the parameter
                            scmdf.Parameters.Add(sqlParam);
                            //set other parameter properties like size, precision, scale etc.
                            SetSqlParameterProperties(sqlParam, key.Value);
                            //set the value for the corresponsing  parameter
                            scmdf.Parameters[ParamName].Value = (key.Value == null) ? DBNull.Value : key.Value;
                        }
                    }
                    SqlDataReader dr = scmdf.ExecuteReader();
                    tblData.Load(dr);
                    // The reader is disposed so that scon can run its next command.
                    dr.Dispose();
                    return tblData;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally 
                {
                    if (scmdf != null)
                        scmdf.Dispose();
                }
            }            
        }

        //added on 2017-11-15 for supplied command execution
        public string fnGetstringvalue_PQT(string Query, SqlConnection scon, SqlTransaction stran = null, Hashtable htWhere = null)
        {
            using (SqlCommand scmdf = new SqlCommand())
            {
                try
                {
                    scmdf.Connection = scon;
                    if (stran != null)
                        scmdf.Transaction = stran;
                    string strVal = "";                    
                    scmdf.CommandText = Query;
                    //where part
                    //for parameterized query
                    if (htWhere != null && htWhere.Count != 0)
                    {
                        foreach (DictionaryEntry key in htWhere)
                        {
                            //now create a context for the new parameter along with the datatype
                            SqlDbType DataType;
                            string strColumnName = fnRetColumnName(key.Key.ToString(), out DataType);
                            string ParamName = "@" + strColumnName;
                            //create a parameter for a command
                            SqlParameter sqlParam = new SqlParameter(ParamName, DataType);
                            //add the parameter
                            scmdf.Parameters.Add(sqlParam);
                            //set other parameter properties like size, precision, scale etc.
                            SetSqlParameterProperties(sqlParam, key.Value);
                            //set the value for the corresponsing  parameter
                            scmdf.Parameters[ParamName].Value = (key.Value == null) ? DBNull.Value : key.Value;
                        }
                    }
                    // A null result and a DBNull result both come back as "".
                    strVal = Convert.ToString(scmdf.ExecuteScalar());
                    //return the determined value
                    return strVal;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (scmdf != null)
                        scmdf.Dispose();
                }
            }
        }

        //added on 2017-11-15 for updating data in a table
        public string fnUpdate_Data_PQT(string strTableName, Hashtable htParam, SqlConnection scon, SqlTransaction stran = null, Hashtable hWhere = null)
        {
            using (SqlCommand scmdf = new SqlCommand())
            {
                try
                {
                    scmdf.Connection = scon;
                    if (stran != null)
                        scmdf.Transaction = stran;
                    var Columnlist = new System.Collections.Generic.List<string>();
                    var Wherelist = new System.Collections.Generic.List<string>();
                    foreach (DictionaryEntry key in htParam)
                    {
                        //now create a context for the new parameter along with the datatype
                        SqlDbType DataType;
                        string strColumnName = fnRetColumnName(key.Key.ToString(), out DataType);
                        string ParamName = "@" + strColumnName;
                        //create a parameter for a command
                        SqlParameter sqlParam = new SqlParameter(ParamName, DataType);
                        //add the parameter
                        scmdf.Parameters.Add(sqlParam);
                        //set other parameter properties like size, precision, scale etc.
                        SetSqlParameterProperties(sqlParam, key.Value);
                        //set the value for the corresponsing  parameter
                        scmdf.Parameters[ParamName].Value = (key.Value == null) ? DBNull.Value : key.Value;
                        //saves the current column name which has to be updated
                        Columnlist.Add(strColumnName + " = " + ParamName);
                    }

                    //now to the where params using PQ
                    //first if the hashtable contains some values
                    if (hWhere != null)
                    {
                        // If hWhere is null or empty, there is no WHERE clause, so every row in
                        // strTableName is updated.
                        foreach (DictionaryEntry key in hWhere)
                        {
                            //now create a context for the new parameter along with the datatype
                            SqlDbType DataType;
                            string strColumnName = fnRetColumnName(key.Key.ToString(), out DataType);
                            string ParamName = "@" + strColumnName;
                            //create a parameter for a command
                            SqlParameter sqlParam = new SqlParameter(ParamName, DataType);
                            //add the parameter
                            scmdf.Parameters.Add(sqlParam);
                            //set other parameter properties like size, precision, scale etc.
                            SetSqlParameterProperties(sqlParam, key.Value);
                            //set the value for the corresponsing  parameter
                            scmdf.Parameters[ParamName].Value = (key.Value == null) ? DBNull.Value : key.Value;
                            //saves the current column name which has to be updated
                            Wherelist.Add(strColumnName + " = " + ParamName);
                        }
                    }

                    //set the command text
                    scmdf.CommandText = "UPDATE " + strTableName + " SET " + string.Join(", ", Columnlist);

                    if (Wherelist.Count > 0)
                    {
                        scmdf.CommandText += " WHERE " + string.Join(" AND ", Wherelist);
                    }
                    return Convert.ToString(scmdf.ExecuteNonQuery());
                }
                catch (Exception ex)
                {
                    // The error text includes the command text that was built.
                    throw new Exception("Error: " + ex.Message + ". Command: " + scmdf.CommandText);
                }
                finally
                {
                    if (scmdf != null)
                        scmdf.Dispose();
                }
            }
        }

        //added on 2017-11-15 for inserting a data into a table
        public string fnInsert_Data_PQT(string strTableName, Hashtable htParam, SqlConnection scon, SqlTransaction stran = null)
        {
            //create a context for the command
            using (SqlCommand scmdf = new SqlCommand())
            {
                try
                {
                    scmdf.Connection = scon;
                    if (stran != null)
                        scmdf.Transaction = stran;
                    var Columnlist = new System.Collections.Generic.List<string>();
                    var Valuelist = new System.Collections.Generic.List<string>();

                    foreach (DictionaryEntry key in htParam)
                    {
                        // Null values are left out of the column list, so those columns take their
                        // database defaults.
                        if (key.Value != null)
                        {
                            //now create a context for the new parameter along with the datatype
                            SqlDbType DataType;
                            string strColumnName = fnRetColumnName(key.Key.ToString(), out DataType);
                            string ParamName = "@" + strColumnName;
                            //create a parameter for a command
                            SqlParameter sqlParam = new SqlParameter(ParamName, DataType);
                            //add the parameter
                            scmdf.Parameters.Add(sqlParam);
                            //set other parameter properties like size, precision, scale etc.
                            SetSqlParameterProperties(sqlParam, key.Value);
                            //set the value for the corresponsing  parameter
                            scmdf.Parameters[ParamName].Value = (key.Value == null) ? DBNull.Value : key.Value;
                            //saves the current column name which is to be inserted
                            Columnlist.Add(strColumnName);
                            //saves the current value which is to be inserted
                            Valuelist.Add(ParamName);
                        }
                    }

                    //prepare the command text
                    scmdf.CommandText = "INSERT INTO " + strTableName + " (" + string.Join(", ", Columnlist) + ") VALUES (" + string.Join(", ", Valuelist) + ")";
                    return Convert.ToString(scmdf.ExecuteNonQuery());
                }
                catch (Exception ex)
                {
                    throw new Exception("Error: " + ex.Message + ". Command: " + scmdf.CommandText);
                }
                finally
                {
                    if (scmdf != null)
                        scmdf.Dispose();
                }
            }
        }

        //executes an update query for parameterized query
        public string fnExecuteQry_PQT(string query, Hashtable htParam, SqlConnection scon, SqlTransaction stran = null)
        {
            using (SqlCommand scmdf = new SqlCommand())
            {
                try
                {
                    scmdf.Connection = scon;
                    if (stran != null)
                        scmdf.Transaction = stran;
                    scmdf.CommandType = CommandType.Text;
                    // htParam must not be null; an empty table simply runs the query with no
                    // parameters.
                    foreach (DictionaryEntry key in htParam)
                    {
                        //now create a context for the new parameter along with the datatype
                        SqlDbType DataType;
                        string strColumnName = fnRetColumnName(key.Key.ToString(), out DataType);
                        string ParamName = "@" + strColumnName;
                        //create a parameter for a command
                        SqlParameter sqlParam = new SqlParameter(ParamName, DataType);
                        //add the parameter
                        scmdf.Parameters.Add(sqlParam);
                        //set other parameter properties like size, precision, scale etc.
                        SetSqlParameterProperties(sqlParam, key.Value);
                        //set the value for the corresponsing  parameter
                        scmdf.Parameters[ParamName].Value = (key.Value == null) ? DBNull.Value : key.Value;
                    }

                    //set the command text
                    scmdf.CommandText = query;

                    //execute the command
                    int result = scmdf.ExecuteNonQuery();
                    return result.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception("Error: " + ex.Message + " | Query: " + query);
                }
                finally
                {
                    if (scmdf != null)
                        scmdf.Dispose();
                }
            }
        }

        //update on 2016-09-08 - to resolve field size issues 
        private void SetSqlParameterProperties(SqlParameter sqlParam, object value)
        {
            // This runs after the parameter has been added to the command but before its Value is
            // set, so the type the key named is already fixed here. Image, DateTime, Int and the
            // other types are left with their default facets.
            if (sqlParam.SqlDbType == System.Data.SqlDbType.VarChar || sqlParam.SqlDbType == System.Data.SqlDbType.NVarChar ||
                sqlParam.SqlDbType == System.Data.SqlDbType.Char || sqlParam.SqlDbType == System.Data.SqlDbType.NChar)
            {
                //if it is a string then you have to set the string size 
                if (value != null)
                {
                    //set the string value and then find its length
                    string sValue = value.ToString().Trim();
                    // The size is the full untrimmed length, e.g. "  abc " gives Size 6, since
                    // a parameter's Size limits how much of a string value is
                    // sent. Empty or blank strings get Size 100.
                    if (!string.IsNullOrWhiteSpace(sValue))
                        sqlParam.Size = value.ToString().Length;
                    else
                        sqlParam.Size = 100;
                }
                else
                    //otherwise set to the default string size of 100
                    sqlParam.Size = 100;
            }
            else if (sqlParam.SqlDbType == System.Data.SqlDbType.VarBinary)
            {
                //When the value is a byte array, you can calculate its size directly
                if (value is byte[])
                {
                    byte[] byteArray = (byte[])value;
                    sqlParam.Size = byteArray.Length;
                }
                else
                {//then you can directly pass -1 as the size to represent varbinary(max)
                    // A Size of -1 maps the parameter to varbinary(max) whenever the value is not
                    // a byte array, including null.
                    sqlParam.Size = -1;
                }
            }
            else if (sqlParam.SqlDbType == System.Data.SqlDbType.Decimal)
            {
                //sets the precision and scale of the decimal without rounding
                SetDecimalPrecisionScale(sqlParam, value);
            }
        }

        //sets the precision and scale for the provided sql parameter without rounding the value
        private void SetDecimalPrecisionScale(SqlParameter sqlParam, object value)
        {
            //to the decimal precision and scale calculations
            //first check whether there is a value
            if (value != null)
            {
                // Precision and scale come from the value's text, not from the column, so they
                // change from call to call. For example, 123.45 gives precision 5 and scale 2, and
                // 7 gives precision 1 and scale 0. A minus sign counts as a digit here, so -12.5
                // gives precision 4 and scale 1. The text is produced with the invariant culture,
                // so the decimal separator is always '.'.
                string sValue = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
                //splitting the value by '.' might provide the numbers  
                string[] arrValues = sValue.Split('.');
                //now setting the precision should be 1s + 2s
                //where 1s = the number of digits before the decimal
                //         2s = the number of digits after the decimal
                int iPrecision = arrValues[0].Length;
                //now check whether there are 2 parameters we got by splitting the value. this means that there are larger numbers in the p.s
                //then this would set the p.s accordingly
                if (arrValues.Length > 1)
                {
                    //set the second integer to hold the digits after the decimal
                    int iScale = arrValues[1].Length;
                    //now calculate the precision
                    iPrecision += iScale;
                    //assign the precision
                    sqlParam.Precision = Convert.ToByte(iPrecision);
                    //assign the scale
                    sqlParam.Scale = Convert.ToByte(iScale);
                }
                else
                {
                    //if there are no digits after the decimal
                    //set the precision
                    sqlParam.Precision = Convert.ToByte(iPrecision);
                    //set the scale
                    sqlParam.Scale = (byte)0;
                }
            }
            else //if there is no sucn value, you need to set the default p.s settings to avoid the p.s default settings
            {
                //setting the p.s to a default value
                sqlParam.Precision = (byte)14;//14 digits the maximum value
                // When the value is null, precision 14 and scale 4 are used instead. The parameter
                // is still sent as DBNull.
                sqlParam.Scale = (byte)4;//4 digits after the decimal
            }
        }

        //resolves the column name and assigns the appropriate datatype
        private string fnRetColumnName(string Param, out SqlDbType DataType)
        {
            //initialize the return values
            string strReturn = Param;
            // Keys without a type hint, and keys whose hint is empty or unknown, are all sent as
            // VarChar. The key text itself becomes the column name, e.g. "NAME" gives column NAME
            // as VarChar.
            DataType = System.Data.SqlDbType.VarChar;

            //first case is that this should have a char length more than ZERO
            if (Param != "")
            {
                //check whether it contains a # -> datatype#columnname
                if (Param.Contains("#"))
                {
                    // Only the first two pieces of the split are read, so "DCM#PRICE#X" resolves
                    // to column PRICE with type Decimal and the rest is ignored. A key like
                    // "#NAME" gives an empty type part and stays VarChar. A key ending in "#"
                    // gives an empty column name, which makes the parameter name just "@".
                    string[] arrColumn = Param.Split('#');

                    strReturn = arrColumn[1].ToString().Trim();
                    //now set the datatype conversion
                    string DtType = arrColumn[0].ToString().Trim();

                    if (DtType != "")
                    {
                        //set the datatype
                        DataType = fnRetDbType(DtType);
                    }
                }
            }
            //return the determined value
            return strReturn;
        }

        //return the datatype corresponding to the sting key
        private SqlDbType fnRetDbType(string DataType)
        {
            System.Data.SqlDbType dbKey = System.Data.SqlDbType.VarChar;
            // The match ignores case, so "nvc" and "NVC" both give NVarChar.
            switch (DataType.ToUpper())
            {
                case "NVC":
                    dbKey = System.Data.SqlDbType.NVarChar;
                    break;

                case "NC":
                    dbKey = System.Data.SqlDbType.NChar;
                    break;

                case "CHR":
                    dbKey = System.Data.SqlDbType.Char;
                    break;

                case "IMG":
                    dbKey = System.Data.SqlDbType.Image;
                    break;

                case "DTM":
                    dbKey = System.Data.SqlDbType.DateTime;
                    break;

                //added to resolve the date only issue - yes done
                case "DT":
                    dbKey = System.Data.SqlDbType.Date;
                    break;

                case "DCM":
                    dbKey = System.Data.SqlDbType.Decimal;
                    break;

                case "TM":
                    dbKey = System.Data.SqlDbType.Time;
                    break;

                case "INT":
                    dbKey = System.Data.SqlDbType.Int;
                    break;

                case "VB":
                    dbKey = System.Data.SqlDbType.VarBinary;
                    break;

                case "BIT":
                    dbKey = System.Data.SqlDbType.Bit;
                    break;

                case "BIN":
                    dbKey = System.Data.SqlDbType.Binary;
                    break;

                //default to varchar as this came in handy
                default:
                    // Any unrecognised hint, such as a misspelling, falls back to VarChar without
                    // raising an error.
                    dbKey = System.Data.SqlDbType.VarChar;
                    break;
            }
            //return the determined value
            return dbKey;
        }

        //ends here - this allows you to intentionally enter custom data types which wll be used by the system
        }
}
