/*
 * Reads a company's tax settings: an alternate tax structure id, and the A5_id and A6_id values of
 * a room tariff. Each lookup builds its SQL by concatenating values, with quotes doubled, and
 * passes both the SQL Server and Oracle connection and command pairs to objConn. Db_Type decides
 * which database runs the query. A separate logger appends messages to a text file under the
 * application's base directory and creates the folder and file when they are missing.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.IO;


namespace WinTariffPosting
{
    public partial class clsCreatePlanPost
    {
        private clsConn objConn = new clsConn();

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null.
        /// </summary>
        private static string fnSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public string fnRetAltTax(SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string pTaxStId, ref string sAltTaxId, bool b2b = false)
        {

            // b2b chooses the column read: B2B_RT_ST when true, sez_Tax_St otherwise, from the row
            // matching the company and tax structure.
            var strSql = " Select " + (b2b ? "B2B_RT_ST" : "sez_Tax_St") + " from FO_TAX_STRUCTURE Where Company_Id='" + fnSqlText(Company_Id) + "' and Tax_struct_Id='" + fnSqlText(pTaxStId) + "'";
            string s = "";
            s = objConn.GetStr(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
            // The same value goes to the ref parameter and the return value, so callers may use
            // either.
            sAltTaxId = s;
            return s;
        }

        public int fnGetTariffInclusiveInd(SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string Room_Ty_Id, string Rate_Ty_Id, string Currency_Id, ref int Plan_Incsv_Tax)
        {
            string strSql = "";
            int A5_id = 0;
            int functionReturnValue = 0;
            string Rt_Cat = "";
            DataTable Dt1;

            strSql = "Select Rate_Cat From FO_ROOM_RATE_TYPE Where Company_Id = '" + fnSqlText(Company_Id.Trim()) + "' And Rate_Ty_Id = '" + fnSqlText(Rate_Ty_Id) + "'";
            Rt_Cat = objConn.GetStr(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);

            strSql = "Select A5_id, A6_id From FO_ROOM_TYPE_TARIFF WHERE COMPANY_ID = '" + fnSqlText(Company_Id.Trim()) + "'" +
                     "  AND ROOM_TY_ID = '" + fnSqlText(Room_Ty_Id) + "' AND RATE_TY_ID = '" + fnSqlText(Rate_Ty_Id) + "' AND CURRENCY_ID = '" + fnSqlText(Currency_Id) + "'";
            Dt1 = objConn.GetDT(Db_Type, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
            // Reset before the lookup so a missing row or a blank A6_id leaves 0 rather than the
            // caller's earlier value.
            Plan_Incsv_Tax = 0;
            if (((Dt1 != null)))
            {
                if (Dt1.Rows.Count > 0)
                {
                    // Only the first matching row is read; a blank column keeps the default 0, and
                    // any other text must parse as an integer for Convert.ToInt32.
                    if ((Dt1.Rows[0]["A5_id"].ToString().Trim() != ""))
                        A5_id = Convert.ToInt32(Dt1.Rows[0]["A5_id"].ToString().Trim());

                    if ((Dt1.Rows[0]["A6_id"].ToString().Trim() != ""))
                        Plan_Incsv_Tax = Convert.ToInt32(Dt1.Rows[0]["A6_id"].ToString().Trim());

                }
            }

            // Returns 0 when no tariff row matched or A5_id was blank.
            functionReturnValue = A5_id;
            return functionReturnValue;

        }
        public void fnLogFile(string Logerrors)
        {
            string sLogFormat = AppDomain.CurrentDomain.BaseDirectory + "\\LogFile";
            string sLogPath = AppDomain.CurrentDomain.BaseDirectory + "\\LogFile\\LogFile.txt";
            FileInfo filexists = new FileInfo(sLogPath);
            StreamWriter fs;
            try
            {
                bool folderExists = Directory.Exists(sLogFormat);
                if (!folderExists)
                {
                    Directory.CreateDirectory(sLogFormat);
                }
                bool filedExists = File.Exists(sLogPath);
                if (!filedExists)
                {
                    // A new file starts with its last-write time and its path ahead of the
                    // message; later calls append a "Date :" stamp with the current time instead.
                    using ((fs = System.IO.File.CreateText(sLogPath)))
                    {
                        fs.WriteLine(System.IO.File.GetLastWriteTime(sLogPath) + Environment.NewLine + sLogPath + Environment.NewLine + Logerrors);
                    }
                }
                else
                {
                    System.IO.File.AppendAllText(sLogPath, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                }
            }
            catch (Exception)
            {
                // Writes to the same path that just failed; a second failure is ignored so logging never throws.
                try
                {
                    System.IO.File.AppendAllText(sLogPath, "Date :" + DateTime.Now + Environment.NewLine + "Give Access permission to LogFile");
                }
                catch (Exception)
                {
                }
            }
        }

    }
}
