/*
 * Copies a reservation's guest items and discounts into the check-in tables for a registration,
 * compares two dates by asking the database for their day difference, and reads or updates
 * transaction-type serial numbers. The copy routines share the class's scmd command and sqlconn
 * connection. Each clears the parameter collection at the start and then adds parameters as it
 * goes, so later statements reuse @CompanyId and @ResNo added earlier; each clears the collection
 * again at the end. Both copies delete the registration's existing check-in rows, then insert one
 * row per reservation row with SR_NO renumbered from 1.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Data.OracleClient;
using wsInit;

namespace CommonFunction
{
    public partial class ClsCheckin
    {
        /// <summary>
        /// Rebuilds the check-in guest items for RegNo from the reservation ResNo, enriched with
        /// fields from the company's active guest-item master, then marks the reservation rows as
        /// moved.
        /// </summary>
        private void prcAddGuestItemChkIn(string ResNo, string RegNo)
        {
            int iIns = 0, iDel = 0, i = 0;
            int irslt;
            string sqlStr = "";
            DataTable dt;
            SqlDataReader dr = null;
            DataRow[] drr;
            Hashtable htIn = null;
            // Master rows with a null A_Ind are loaded once into dt and searched in memory for
            // every reservation row further down.
            sqlStr = "Select Guest_Item_Id, Guest_Item_Nm,  Chr_Amt, C_Ind, R_Ind, Chr_Ty, Seq_No ,C_Id From FO_GUEST_ITEM where Company_Id=@CompanyId and A_Ind is null";
            dt = new DataTable();
            scmd.CommandText = sqlStr;
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@CompanyId", compId.Trim());
            dr = scmd.ExecuteReader();
            dt.Load(dr);
            dr.Close();
            dr.Dispose();
            dr = null;
            // The delete always runs, so a reservation with no items leaves the registration with
            // no check-in items.
            sqlStr = "DELETE FROM FO_CHECKIN_GUEST_ITEM WHERE COMPANY_ID = @CompanyId AND REG_NO = @RegNo";
            scmd.Connection = sqlconn;
            scmd.CommandText = sqlStr;
            // @CompanyId is still attached from the master query, so only @RegNo has to be added
            // here; @ResNo is added the same way before the next query.
            scmd.Parameters.AddWithValue("@RegNo", RegNo);
            iDel = scmd.ExecuteNonQuery();
            DataTable dt1;
            // Style 101 formats mm/dd/yyyy and style 108 formats hh:mm:ss, with LEFT keeping 8
            // characters. When glbalTm holds an offset such as +05:30, the current time is taken
            // from SYSDATETIMEOFFSET shifted to that offset instead of GETDATE(), so CURDTTM and
            // CURDT follow that offset.
            sqlStr = "SELECT CONVERT(VARCHAR,CR_DT,101) + ' ' + CONVERT(VARCHAR,CR_DT,108) AS CRDT,"
               + "CONVERT(VARCHAR," + (glbalTm.Trim() == "" ? "GETDATE()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')") + ",101) + ' ' + LEFT(CONVERT(VARCHAR," + (glbalTm.Trim() == "" ? "GETDATE()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')") + ",108),8) AS CURDTTM, "
               + "CONVERT(VARCHAR,I_DT,101) AS IDT,"
               + "CONVERT(VARCHAR," + (glbalTm.Trim() == "" ? "GETDATE()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')") + ",101) AS CURDT,"
               + "* FROM FO_RESERVE_GUEST_ITEM WHERE COMPANY_ID = @CompanyId"
               + " AND RESERVE_NO = @ResNo"
               + " ORDER BY SR_NO";
            dt1 = new DataTable();
            scmd.CommandText = sqlStr;
            scmd.Parameters.AddWithValue("@ResNo", ResNo);
            dr = scmd.ExecuteReader();
            dt1.Load(dr);
            dr.Close();
            dr.Dispose();
            dr = null;
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (i = 0; i < dt1.Rows.Count; i++)
                {
                    htIn = new Hashtable();
                    htIn.Add("COMPANY_ID", compId.Trim());
                    htIn.Add("REG_NO", RegNo);
                    // SR_NO restarts at 1 and follows the reservation's SR_NO order, so
                    // reservation numbers 3, 7, 9 become 1, 2, 3.
                    htIn.Add("SR_NO", (i + 1));
                    // Columns whose trimmed value is empty are not added to htIn.
                    if (dt1.Rows[i]["GUEST_ITEM_ID"].ToString().Trim() != "")
                        htIn.Add("GUEST_ITEM_ID", dt1.Rows[i]["GUEST_ITEM_ID"].ToString().Trim());
                    if (dt1.Rows[i]["RQ_QTY"].ToString().Trim() != "")
                        htIn.Add("RQ_QTY", dt1.Rows[i]["RQ_QTY"].ToString().Trim());
                    if (dt1.Rows[i]["CHR_AMT"].ToString().Trim() != "")
                        htIn.Add("CHR_AMT", dt1.Rows[i]["CHR_AMT"].ToString().Trim());
                    if (dt1.Rows[i]["NARRATION"].ToString().Trim() != "")
                        htIn.Add("NARRATION", dt1.Rows[i]["NARRATION"].ToString().Trim());

                    // Creator and creation time are kept from the reservation when present;
                    // otherwise the current UserId and the current database time are used.
                    if (dt1.Rows[i]["CR_USER"].ToString().Trim() != "")
                        htIn.Add("CR_USER", dt1.Rows[i]["CR_USER"].ToString().Trim());
                    else
                        htIn.Add("CR_USER", UserId);
                    if (dt1.Rows[i]["CRDT"].ToString().Trim() != "")
                        htIn.Add("CR_DT", dt1.Rows[i]["CRDT"].ToString().Trim());
                    else
                        htIn.Add("CR_DT", dt1.Rows[i]["CURDTTM"].ToString().Trim());
                    htIn.Add("UPDATE_BY", UserId);
                    // Update time always comes from the query's CURDTTM rather than the
                    // application clock.
                    htIn.Add("UPDATE_DT", dt1.Rows[i]["CURDTTM"].ToString().Trim());
                    // Issue date and issuer are only recorded when an issued quantity exists,
                    // falling back to today's date and the current user; with no issued quantity,
                    // I_QTY is stored as 0 and neither field is added.
                    if (dt1.Rows[i]["I_QTY"].ToString().Trim() != "")
                    {
                        htIn.Add("I_QTY", dt1.Rows[i]["I_QTY"].ToString().Trim());
                        if (dt1.Rows[i]["IDT"].ToString().Trim() != "")
                            htIn.Add("I_Dt", dt1.Rows[i]["IDT"].ToString().Trim());
                        else
                            htIn.Add("I_Dt", dt1.Rows[i]["CURDT"].ToString().Trim());
                        if (dt1.Rows[i]["I_By"].ToString().Trim() != "")
                            htIn.Add("I_BY", dt1.Rows[i]["I_By"].ToString().Trim());
                        else
                            htIn.Add("I_BY", UserId);
                    }
                    else
                    {
                        htIn.Add("I_QTY", 0);
                    }
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // The master lookup matches on the item id text; the master's C_Ind is
                        // stored as A_IND, Chr_Ty as C_IND and C_Id as C_ID, and nothing is added
                        // when the id is absent from the master.
                        drr = dt.Select("Guest_Item_Id='" + dt1.Rows[i]["GUEST_ITEM_ID"].ToString().Trim() + "'");
                        if (drr.Length > 0)
                        {
                            if (drr[0]["C_Ind"].ToString().Trim() != "")
                                htIn.Add("A_IND", drr[0]["C_Ind"].ToString().Trim());
                            if (drr[0]["Chr_Ty"].ToString().Trim() != "")
                                htIn.Add("C_IND", drr[0]["Chr_Ty"].ToString().Trim());
                            if (drr[0]["C_Id"].ToString().Trim() != "")
                                htIn.Add("C_ID", drr[0]["C_Id"].ToString().Trim());
                        }
                    }
                    // The insert text comes from cDbUntility.wInsertQry over htIn, and scmd still
                    // carries the parameters added above while it runs.
                    sqlStr = cDbUntility.wInsertQry("FO_CHECKIN_GUEST_ITEM", htIn);
                    scmd.Connection = sqlconn;
                    scmd.CommandText = sqlStr;
                    iIns = scmd.ExecuteNonQuery();

                    htIn.Clear();
                }
            }
            // Only rows whose MV_IND is still null are set to 1, and this runs even when the
            // reservation had no items.
            sqlStr = "Update FO_RESERVE_GUEST_ITEM SET MV_IND = 1 WHERE COMPANY_ID = @CompanyId AND RESERVE_NO = @ResNo AND MV_IND IS NULL";
            scmd.Connection = sqlconn;
            scmd.CommandText = sqlStr;
            irslt = scmd.ExecuteNonQuery();
            // Leaves scmd with no parameters for whatever statement the class runs next.
            scmd.Parameters.Clear();
        }


        /// <summary>
        /// Copies the reservation's discount rows into FO_CHECKIN_DISC for RegNo, carrying over
        /// only type, id and percentage.
        /// </summary>
        private void prcRecordDiscountChkIn(string ResNo, string RegNo)
        {
            string strqry = "";
            int iIns = 0, iDel = 0;
            strqry = "SELECT * FROM FO_RESERVE_DISC WHERE COMPANY_ID = @CompanyId AND RESERVE_NO = @ResNo";
            DataTable dt = new DataTable();
            SqlDataReader dr = null;
            scmd.CommandText = strqry;
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@CompanyId", compId.Trim());
            scmd.Parameters.AddWithValue("@ResNo", ResNo);
            dr = scmd.ExecuteReader();
            dt.Load(dr);
            dr.Close();
            dr.Dispose();
            dr = null;
            // Unlike the guest-item copy, the delete happens only when the reservation has
            // discounts, so a reservation with none leaves any existing check-in discounts in
            // place.
            if (dt != null && dt.Rows.Count > 0)
            {
                strqry = "DELETE FROM FO_CHECKIN_DISC WHERE COMPANY_ID = @CompanyId AND REG_NO = @RegNo";
                scmd.Connection = sqlconn;
                scmd.CommandText = strqry;
                scmd.Parameters.AddWithValue("@RegNo", RegNo);
                iDel = scmd.ExecuteNonQuery();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Hashtable htIn = new Hashtable();
                    htIn.Add("COMPANY_ID", compId.Trim());
                    htIn.Add("REG_NO", RegNo);
                    // Numbered 1, 2, 3 in the order the select returned the rows.
                    htIn.Add("SR_NO", (i + 1));
                    if (dt.Rows[i]["DISC_TYPE"].ToString().Trim() != "")
                        htIn.Add("DISC_TYPE", dt.Rows[i]["DISC_TYPE"].ToString().Trim());
                    if (dt.Rows[i]["DISC_ID"].ToString().Trim() != "")
                        htIn.Add("DISC_ID", dt.Rows[i]["DISC_ID"].ToString().Trim());
                    if (dt.Rows[i]["DISC_PER"].ToString().Trim() != "")
                        htIn.Add("DISC_PER", dt.Rows[i]["DISC_PER"].ToString().Trim());
                    strqry = cDbUntility.wInsertQry("FO_CHECKIN_DISC", htIn);
                    scmd.Connection = sqlconn;
                    scmd.CommandText = strqry;
                    iIns = scmd.ExecuteNonQuery();
                    htIn.Clear();
                }
            }
            scmd.Parameters.Clear();
        }

        /// <summary>
        /// Returns true when the database's day difference from FrmDt to ToDt satisfies Fmt: GR
        /// positive, LS negative, EQ zero, GE zero or more, LE zero or less. For a difference of 2,
        /// GR and GE return true while LS, EQ and LE return false; an unrecognised Fmt always
        /// returns false.
        /// </summary>
        public bool CmpDay(string FrmDt, string ToDt, string Fmt)
        {
            try
            {
                ChannelManagerLib.DAL.DBCon wDbcon = new ChannelManagerLib.DAL.DBCon(cmnConString);
                string strDay = "";
                bool ret = false;
                DataTable dtTmp = new DataTable();
                // Both dates are embedded as quoted literals after escaping, so the database
                // parses them and a string it cannot read ends in the catch block.
                string strQry = "SELECT DATEDIFF(\"d\",'" + EscapeSqlText(FrmDt) + "','" + EscapeSqlText(ToDt) + "') AS DIFFDATE";
                dtTmp = wDbcon.GetDatatable(strQry);
                if (dtTmp != null && dtTmp.Rows.Count > 0)
                {
                    strDay = dtTmp.Rows[0]["DIFFDATE"].ToString();
                    if (Fmt == "GR")
                    {
                        // Convert.ToInt32 needs the DIFFDATE text to be a whole number; anything
                        // else throws and is handled below.
                        if (Convert.ToInt32(strDay) > 0)
                        {
                            return (ret = true);
                        }
                    }
                    else if (Fmt == "LS")
                    {
                        if (Convert.ToInt32(strDay) < 0)
                        {
                            return (ret = true);
                        }
                    }
                    else if (Fmt == "EQ")
                    {
                        if (Convert.ToInt32(strDay) == 0)
                        {
                            return (ret = true);
                        }
                    }
                    else if (Fmt == "GE")
                    {
                        if (!(Convert.ToInt32(strDay) < 0))
                        {
                            return (ret = true);
                        }
                    }
                    else if (Fmt == "LE")
                    {
                        if (!(Convert.ToInt32(strDay) >0 ))
                        {
                            return (ret = true);
                        }
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                // The error is logged before being rethrown, so callers still receive the failure.
                LogFileErr("exception " + ex.ToString());
                throw ex;
            }
        }

       

        /// <summary>
        /// Doubles each single quote so the text stays inside one SQL string literal, turning a'b
        /// into a''b; null becomes an empty string.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Always returns an empty string. Only icase 4 touches the database: it sets TRN_SNO to
        /// blockno for the matching company and transaction type.
        /// </summary>
        public string fnTransactionSno1(int icase, string compid, int blockno, string Ary)
        {
            string strqry = "";
            strqry = "Select *  from FO_Trn_Type ";
            string sqlstatemnt;

            int iUpd;
            if (icase == 2)
            {
                strqry += " where company_id='" + EscapeSqlText(compid.Trim()) + "' and trn_ty_id='" + EscapeSqlText(Ary) + "'";
            }
            else if (icase == 3)
            {
                strqry += "where company_id='" + EscapeSqlText(compid.Trim()) + "'";
            }
            else if (icase == 4)
            {
                // Upper is applied to the column but not to Ary, so Ary must already be upper case
                // for any row to match.
                sqlstatemnt = "UPDATE FO_TRN_TYPE SET  TRN_SNO = @BlockNo WHERE COMPANY_ID = @CompanyId AND  Upper(TRN_TY_ID) = @TrnTyId";
                scmd.Connection = sqlconn;
                scmd.CommandText = sqlstatemnt;
                scmd.Parameters.Clear();
                scmd.Parameters.AddWithValue("@BlockNo", blockno);
                scmd.Parameters.AddWithValue("@CompanyId", compid.Trim());
                scmd.Parameters.AddWithValue("@TrnTyId", Ary ?? "");
                iUpd = scmd.ExecuteNonQuery();
                scmd.Parameters.Clear();
            }
            return "";
        }

        /// <summary>
        /// Returns FO_Trn_Type rows: icase 2 filters by company and transaction type, icase 3 by
        /// company only, and any other value selects every row. For icase 4 the TRN_SNO update runs
        /// first, and the select that follows is unfiltered, returning all rows.
        /// </summary>
        public DataTable fnTransactionSno(int icase, string compid, int blockno, string Ary)
        {
            // Reads through a DBCon opened on cmnConString, while the icase 4 update goes through
            // the class's own scmd and sqlconn.
            ChannelManagerLib.DAL.DBCon wDbcon = new ChannelManagerLib.DAL.DBCon(cmnConString);
            string strqry = "";
            strqry = "Select *  from FO_Trn_Type ";
            string sqlstatemnt;
            DataTable TrnInfo;
            int iUpd;
            if (icase == 2)
            {
                strqry += " where company_id='" + EscapeSqlText(compid.Trim()) + "' and trn_ty_id='" + EscapeSqlText(Ary) + "'";
            }
            else if (icase == 3)
            {
                strqry += "where company_id='" + EscapeSqlText(compid.Trim()) + "'";
            }
            else if (icase == 4)
            {
                sqlstatemnt = "UPDATE FO_TRN_TYPE SET  TRN_SNO = @BlockNo WHERE COMPANY_ID = @CompanyId AND  Upper(TRN_TY_ID) = @TrnTyId";
                scmd.Connection = sqlconn;
                scmd.CommandText = sqlstatemnt;
                scmd.Parameters.Clear();
                scmd.Parameters.AddWithValue("@BlockNo", blockno);
                scmd.Parameters.AddWithValue("@CompanyId", compid.Trim());
                // A null Ary is sent as an empty string, which matches only a type id whose
                // upper-case form is empty.
                scmd.Parameters.AddWithValue("@TrnTyId", Ary ?? "");
                iUpd = scmd.ExecuteNonQuery();
                scmd.Parameters.Clear();
            }
            TrnInfo = wDbcon.GetDatatable(strqry);
            return TrnInfo;
        }
    }
}
