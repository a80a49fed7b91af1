/*
 * Wraps SQL Server access for the RennoLio namespace, which the global using imports into every
 * file of the project. Constructing clsDbUtil reads wins.xml into static settings and builds
 * wsConString. A wsOpenConnection overload then opens wsCon, and the isTrans overloads can also
 * begin a transaction bound to the shared wsCmd. The ws* fetch and insert methods run text queries
 * through that shared command, so they join whatever transaction it carries, and
 * wsCloseConnection(bool, bool) commits or rolls it back. The *_NEW, *Async and fn* methods run on
 * a connection or command the caller supplies and do not use wsCon.
 */
global using RennoLio;
using System.Data.SqlClient;
using System.Data;
using System.Threading.Tasks;

using System;

namespace RennoLio
{
    public class clsDbUtil
    {
        //sql connection
        public static SqlConnection con;
        /// <summary>
        /// Set only by the isTrans open overloads; wsCloseConnection(bool, bool) commits or rolls
        /// it back when bTrans is true.
        /// </summary>
        private SqlTransaction wsTrn = null;
        /// <summary>
        /// One command object reused by every ws* query method, so a transaction attached by a
        /// transactional open also covers later wsGetRows, wsGetVal, wsInsert and similar calls on
        /// this instance.
        /// </summary>
        private SqlCommand wsCmd = new SqlCommand();
        private DataTable wsTbl = null;
        private SqlDataReader wsRedr = null;
        /// <summary>
        /// Reset to false by each isTrans open that creates a connection, and set true only once
        /// its transaction has begun; it decides whether closing commits or rolls back.
        /// </summary>
        private bool bTrans;

        private string wsResVal = string.Empty;
        private int wsResInt = 0;
        /// <summary>
        /// Built by FnGetServerName and used by the open overloads that take no connection string.
        /// </summary>
        public string wsConString = string.Empty;

        /// <summary>
        /// Each open overload replaces this with a new connection only when it is null, Closed or
        /// Broken.
        /// </summary>
        public SqlConnection wsCon = new SqlConnection();

       
               
        /// <summary>
        /// Filled only by the parameterless wsOpenConnection, with the value of wsConString.
        /// </summary>
        public string ConString { get; set; }

        public string PostURL { get; set; }

        public string _rosetApiKey { get; set; }

        public string _detectLangKey { get; set; }
        public string othLangs { get; set; }

        #region service load

        /// <summary>
        /// Loads settings on every construction and drops the status, so blank settings surface
        /// only when a later open fails, while a missing or unreadable wins.xml makes ReadXml throw
        /// here.
        /// </summary>
        public clsDbUtil()
        { bool status = FnGetServerName(); }



        public static string m_Doc = AppDomain.CurrentDomain.BaseDirectory + "\\wins.xml";

        /// <summary>
        /// Static, so all instances share these values and each new instance overwrites them with
        /// the file's first row.
        /// </summary>
        public static string SNM = "";
        public static string DbNm = "";
        public static string Uid = "";
        public static string Pwd = "";
        public static string InvInterval = "";
        public static string StopInventory = "";

        /// <summary>
        /// Returns true when SNM, DbNm, Uid and Pwd are all non-blank after trimming.
        /// </summary>
        public bool FnGetServerName()
        {
            bool g_status = false;
            DataSet dsSrvr = new DataSet();

            //read params from xml
            dsSrvr.ReadXml(m_Doc);
            DataTable wintbl = new DataTable();

            // Only the first table and its first row are used; a file that yields no table makes
            // this indexer throw.
            wintbl = dsSrvr.Tables[0];

            if (wintbl != null && wintbl.Rows.Count > 0)
            {
                SNM = wintbl.Rows[0]["SNM"].ToString();
                DbNm = wintbl.Rows[0]["DNM"].ToString();
                Uid = wintbl.Rows[0]["USR"].ToString();
                Pwd = wintbl.Rows[0]["PWD"].ToString();
                PostURL = wintbl.Rows[0]["POSTURL"].ToString();
                InvInterval = wintbl.Rows[0]["PARTIAL_INV_INTERVAL"].ToString();
                StopInventory = wintbl.Rows[0]["STOP_INVENTORY"].ToString();

                // For example SNM "s1", DbNm "d1", Uid "u" and Pwd "p" give
                // "Server=s1;Database=d1;UID =u; Pwd=p;".
                wsConString = "Server=" + SNM + ";Database=" + DbNm + ";UID =" + Uid + "; Pwd=" + Pwd + ";";
            }

            // The test reads the static fields, so values left by an earlier instance still count
            // when this file has no rows.
            if (SNM.Trim().Length > 0 && DbNm.Trim().Length > 0 && Uid.Trim().Length > 0 && Pwd.Trim().Length > 0)
            {
                g_status = true;
            }

            return g_status;
        }
        #endregion

        #region Open

        /// <summary>
        /// Does nothing when wsCon is already open. Either catch rethrows a plain Exception
        /// carrying only the message, with SQL errors prefixed "SQLError: ".
        /// </summary>
        public void wsOpenConnection()
        {
            if ((wsCon == null || wsCon.State == ConnectionState.Closed || wsCon.State == ConnectionState.Broken))
            {
                try
                {
                    ConString = wsConString;
                    wsCon = new SqlConnection(wsConString);
                    wsCon.Open();
                }
                catch (SqlException ex)
                {
                    throw new Exception("SQLError: " + ex.Message);
                }
                catch (Exception Ex)
                {
                    throw new Exception(Ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns whether wsCon is open afterwards, which is also true when it was open already.
        /// </summary>
        public bool wsOpenConnection(string wsConSrr)
        {
            if ((wsCon == null || wsCon.State == ConnectionState.Closed || wsCon.State == ConnectionState.Broken))
            {
                try
                {
                    wsCon = new SqlConnection(wsConSrr);
                    wsCon.Open();
                }
                catch (SqlException ex)
                {
                    throw new Exception("SQLError: " + ex.Message);
                }
                catch (Exception Ex)
                {
                    throw new Exception(Ex.Message);
                }
            }
            return wsCon.State == ConnectionState.Open;
        }

        /// <summary>
        /// When wsCon is already open, no transaction begins and wsCmd is returned with whatever
        /// connection and transaction it had before.
        /// </summary>
        public SqlCommand wsOpenConnection(bool isTrans)
        {

            if ((wsCon == null || wsCon.State == ConnectionState.Closed || wsCon.State == ConnectionState.Broken))
            {
                try
                {
                    wsCon = new SqlConnection(wsConString);
                    wsCon.Open();
                    bTrans = false;
                    if (isTrans)
                    {
                        // Binding wsCmd to this connection and transaction lets the ws* query
                        // methods run inside the transaction with no further setup.
                        wsCmd.Connection = wsCon;
                        wsTrn = wsCon.BeginTransaction();
                        bTrans = true;
                        wsCmd.Transaction = wsTrn;
                    }
                }
                catch (SqlException ex)
                {
                    throw new Exception("SQLError: " + ex.Message);
                }
                catch (Exception Ex)
                {
                    throw new Exception(Ex.Message);
                }
            }

            return wsCmd;
        }

        public SqlCommand wsOpenConnection(string wsConSrr, bool isTrans)
        {
            if ((wsCon == null || wsCon.State == ConnectionState.Closed || wsCon.State == ConnectionState.Broken))
            {
                try
                {
                    wsCon = new SqlConnection(wsConSrr);
                    wsCon.Open();
                    bTrans = false;
                    if (isTrans)
                    {
                        wsCmd.Connection = wsCon;
                        wsTrn = wsCon.BeginTransaction();
                        bTrans = true;
                        wsCmd.Transaction = wsTrn;
                    }
                }
                catch (SqlException ex)
                {
                    throw new Exception("SQLError: " + ex.Message);
                }
                catch (Exception Ex)
                {
                    throw new Exception(Ex.Message);
                }
            }

            return wsCmd;
        }
        #endregion

        #region Close
        public bool wsCloseConnection()
        {
            if (wsCon != null) { wsCon.Close(); }
            return wsCon == null || wsCon.State == ConnectionState.Closed;
        }

        /// <summary>
        /// Commit and rollback apply only after a transactional open; otherwise both flags are
        /// ignored and the connection is just closed.
        /// </summary>
        public void wsCloseConnection(bool IsCommit, bool IsRollback)
        {
            if (wsCon != null)
            {
                if (bTrans)
                {
                    if (IsCommit) { wsTrn.Commit(); }
                    if (IsRollback) { wsTrn.Rollback(); }
                }
                wsCon.Close();
            }
        }
        #endregion

        #region Fetching
        /// <summary>
        /// wsCon must already be open, because ExecuteReader does not open it.
        /// </summary>
        public DataTable wsGetRows(string wsQry)
        {
            wsTbl = null;

            wsTbl = new DataTable();

            wsCmd.Connection = wsCon;
            wsCmd.CommandText = wsQry;
            wsRedr = wsCmd.ExecuteReader();
            wsTbl.Load(wsRedr);

            return wsTbl;
        }

        public string wsGetVal(string wsQry)
        {

            // Only a Closed connection is reopened here; a Broken one is left as it is.
            if (wsCon.State == ConnectionState.Closed) { wsCon.Open(); }
            wsCmd.Connection = wsCon;
            wsCmd.CommandText = wsQry;
            // No row or a NULL value comes back as an empty string.
            wsResVal = Convert.ToString(wsCmd.ExecuteScalar());

            return wsResVal;
        }

        public int wsGetInt(string wsQry)
        {
            wsCmd.Connection = wsCon;
            wsCmd.CommandText = wsQry;
            // No row gives 0, while a NULL value makes Convert.ToInt32 throw.
            wsResInt = Convert.ToInt32(wsCmd.ExecuteScalar());

            return wsResInt;
        }

        public DataSet wsGetDataSet(string wsQry)
        {
            DataSet wsDs = new DataSet();
            wsCmd.Connection = wsCon;
            wsCmd.CommandText = wsQry;
            // The adapter opens wsCon if it is closed and returns it to that state after filling.
            new SqlDataAdapter(wsCmd).Fill(wsDs);
            return wsDs;
        }

        // Forms that run on a connection the caller owns and has opened.
        public string wsGetStringValAsync_NEW(string wsQry, SqlConnection wsConn)
        {
            // A fresh command per call, so no transaction is attached and the caller's connection
            // must already be open.
            return Convert.ToString(new SqlCommand(wsQry, wsConn).ExecuteScalar());
        }

        public DataTable wsGetDataTableAsync_NEW(string wsQry, SqlConnection wsConn)
        {
            DataTable wsDt = new DataTable();
            wsDt.Load(new SqlCommand(wsQry, wsConn).ExecuteReader());
            return wsDt;
        }

        public async Task<string> wsGetStringValAsync(string wsQry, SqlConnection wsConn)
        {
            return Convert.ToString(await new SqlCommand(wsQry, wsConn).ExecuteScalarAsync());
        }

        public async Task<DataTable> wsGetDataTableAsync(string wsQry, SqlConnection wsConn)
        {
            DataTable wsDt = new DataTable();
            // Only the reader is awaited; Load then reads all rows synchronously.
            wsDt.Load(await new SqlCommand(wsQry, wsConn).ExecuteReaderAsync());
            return wsDt;
        }

        public Task<DataTable> wsGetRowsAsync(string wsQry, SqlConnection wsConn)
        {
            return wsGetDataTableAsync(wsQry, wsConn);
        }

        // Forms that run on the caller's command (and its transaction); the same as clsCommonData's.
        public DataTable fnGetDataTable(SqlCommand sCmd, string sQry)
        {
            return new ChannelManagerLib.clsCommonData().fnGetDataTable(sCmd, sQry);
        }

        public string fnGetStringVal(SqlCommand sCmd, string sQry)
        {
            return new ChannelManagerLib.clsCommonData().fnGetStringValue(sCmd, sQry);
        }

        public int fnGetIntegerVal(SqlCommand sCmd, string sQry)
        {
            return new ChannelManagerLib.clsCommonData().fnGetIntegerValue(sCmd, sQry);
        }

        public void fnExecuteQuery(SqlCommand sCmd, string sQry)
        {
            // Overwrites the caller's command text; the statement runs on that command's
            // connection and transaction, and its row count is discarded.
            sCmd.CommandText = sQry;
            sCmd.ExecuteNonQuery();
        }
        #endregion

        #region Insertion
        public void wsInsert(string wsQry)
        {
            wsCmd.Connection = wsCon;
            wsCmd.CommandText = wsQry;
            // Runs any non-query statement, not only inserts, through the shared command and its
            // transaction; the affected row count is not returned.
            wsCmd.ExecuteNonQuery();
        }
        #endregion
       
    }
}
