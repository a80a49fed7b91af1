/*
 * Runs SQL text against SQL Server through one shared SqlConnection and one reused SqlCommand, and
 * appends error text to a log file under the application base directory. Set wsConString before
 * calling wsOpenConnection, which builds a new connection from it. The three query methods reopen
 * wsCon only when it is closed. Because they share wsCmd, each call overwrites the command text of
 * the previous one.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
namespace ChannelManagerLib.Ixtenix
{
    class DBConn
    {
        /// <summary>
        /// This starts without a connection string; wsOpenConnection replaces it with one built
        /// from wsConString.
        /// </summary>
        public SqlConnection wsCon = new SqlConnection();
        SqlCommand wsCmd = new SqlCommand();
        SqlDataReader wsRedr = null;
        string wsResVal = string.Empty;
        DataTable wsTbl = null;

        string _wsConString = null;
        public string wsConString
        {
            get
            {
                return _wsConString;
            }
            set
            {
                _wsConString = value;
            }
        }

        public void wsOpenConnection()
        {
            // A connection that is already open or busy is left as it is; only a missing, closed
            // or broken one is replaced.
            if (wsCon == null || wsCon.State == ConnectionState.Closed || wsCon.State == ConnectionState.Broken)
            {
                try
                {
                    wsCon = new SqlConnection(wsConString);
                    wsCon.Open();
                }
                catch (SqlException sqlDBHDexception)
                {
                    // The caller receives only the message text, prefixed "SQLError: ", in a plain
                    // Exception.
                    throw new Exception("SQLError: " + sqlDBHDexception.Message);
                }
                catch (Exception DBHDexception)
                {
                    throw new Exception(DBHDexception.Message);
                }
            }
        }
        public void wsCloseConnection()
        {
            if (wsCon != null)
            {
                wsCon.Close();
            }
        }

        //To fetch multiple row from database.
        public DataTable wsGetRows(string wsQry)
        {
            wsTbl = null;
            wsTbl = new DataTable();
            // This reopens with the connection string wsCon already holds, so a Broken state is
            // not handled here.
            if (wsCon.State == ConnectionState.Closed) wsCon.Open();
            wsCmd.Connection = wsCon;
            // Timeout is in seconds, so each query may run for up to five minutes.
            wsCmd.CommandTimeout = 300;
            wsCmd.CommandText = wsQry;
            wsRedr = wsCmd.ExecuteReader();
            wsTbl.Load(wsRedr);
            return wsTbl;
        }

        //Select statement which return only single value.
        public string wsGetVal(string wsQry)
        {
            wsResVal = "";
            if (wsCon.State == ConnectionState.Closed) wsCon.Open();
            wsCmd.CommandTimeout = 300;
            wsCmd.Connection = wsCon;
            wsCmd.CommandText = wsQry;
            // Convert.ToString maps a null result (no rows) and DBNull to an empty string, so both
            // return "".
            wsResVal = Convert.ToString(wsCmd.ExecuteScalar());

            return wsResVal.Trim();
        }
        public int wsExecuteQry(string wsQry)
        {
            int wsRes = 0;
            if (wsCon.State == ConnectionState.Closed) wsCon.Open();
            wsCmd.CommandTimeout = 300;
            wsCmd.Connection = wsCon;
            wsCmd.CommandText = wsQry;
            // This is the affected-row count, or -1 for statements that are not INSERT, UPDATE or
            // DELETE.
            wsRes = wsCmd.ExecuteNonQuery();
            return wsRes;
        }

        public void LogFileErr_1(String Logerrors)
        {
            String wsPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            String wsPath_1 = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/Error.txt";

            try
            {
                if (!Directory.Exists(wsPath))
                    Directory.CreateDirectory(wsPath);
                // The first entry carries a timestamp, the file path and the text; later entries
                // start with "Date :" instead.
                if (!File.Exists(wsPath_1))
                {

                    using (StreamWriter sw = File.CreateText(wsPath_1))
                    {
                        // Stamps the entry with the current time.
                        sw.WriteLine(DateTime.Now + Environment.NewLine + wsPath_1 + Environment.NewLine + Logerrors);
                    }
                }
                else
                {
                    File.AppendAllText(wsPath_1, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }
    }
}
