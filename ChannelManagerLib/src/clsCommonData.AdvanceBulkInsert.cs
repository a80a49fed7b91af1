/*
 * Records an advance or refund amount as a front-office miscellaneous transaction, and builds or
 * cleans the SQL text that other code runs. fnSaveAdvanceAmount runs everything on one
 * caller-supplied SqlCommand. It reads the next serial numbers from FO_MISC_SNO, inserts a row
 * into FO_MISC_TRN, then writes the incremented numbers back, removing each parameter it adds so
 * the command is left without them. Insert_DataBulk turns a Hashtable into INSERT text or into an
 * extra VALUES row, and the sanitizers strip non-ASCII characters and remove listed SQL tokens
 * only when a keyword check flags the input. fnSendMail loads reservation confirmation data for
 * mode "N" or "C" and builds an HTML string from it.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Data.Common;
using WinMail;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using LangTransLib;
namespace ChannelManagerLib
{
    public partial class clsCommonData
    {
       public void fnSaveAdvanceAmount(string CompId, SqlCommand sCmd, string crConString, string vGstNm, string AccDt, string ReserveNo, string AdvAmt, string BsCur, string UserId, bool RefundMode)
       {

           string vMiscType = "A", vPrf = "", Query, vPType, vRRevID, vRRevNm;
           int vDrcr = 2;
           int vRRevTrNo = 0, vRRevTrNo1 = 0;
           DataTable dtCB = new DataTable();
           string vUserLogin = "2", vIoca = "", varAudit;
           // The GMT helper returns an expression that is run through SELECT, so the created date
           // comes from the database rather than the local clock.
           CommonFunction.GreenwichMeanTime pGMT = new CommonFunction.GreenwichMeanTime();
           varAudit = pGMT.fnGetGMTTime(CompId, crConString, "1");
           vPType = pGMT.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.GMTDate,varAudit, ref vIoca);
           Query = "SELECT " + vPType;
           sCmd.CommandText = Query;
           string vCreatedDT = Convert.ToString(sCmd.ExecuteScalar());
           // The misc type picks which serial row in FO_MISC_SNO is read and updated and is stored
           // on the transaction, so advances ("A") and refunds ("R") are numbered separately.
           if (RefundMode) vMiscType = "R";
           if(UserId == "STH")vUserLogin = "H";

           Query = "SELECT ISNULL(PRF,'') AS PRF,ISNULL(SNO,0) as TRN_NO, ISNULL(DISP_SNO,0) as DISPLAY_BILL_NO "
                  + "FROM FO_MISC_SNO (NOLOCK) WHERE COMPANY_ID = @CompId "
                  + "AND UPPER(MISC_TY_ID) ='" + vMiscType + "'";
           dtCB = new DataTable();
           sCmd.CommandText = Query;
           // The parameter is removed again right after the read, so later queries on this shared
           // command can add @CompId afresh.
           sCmd.Parameters.AddWithValue("@CompId", CompId);
           SqlDataReader drSno = sCmd.ExecuteReader();
           // DataTable.Load reads every row, so the reader is finished before the same command
           // runs its next query.
           dtCB.Load(drSno);
           sCmd.Parameters.RemoveAt("@CompId");

           // If no serial row exists for this company and misc type, nothing is inserted or
           // updated and the method returns without an error.
           if (dtCB.Rows.Count > 0)
           {
               vRRevID = ""; vRRevNm = "";
               Query=" SELECT S.REVENUE_ID,R.REVENUE_NM FROM FC_BILL_SETTLE_MODE S (NOLOCK), FC_REVENUE R (NOLOCK) " +
                          " WHERE S.COMPANY_ID = @CompId AND S.SETL_MODE_ID = '" + vUserLogin + "' "+
                          " AND R.COMPANY_ID = S.COMPANY_ID AND R.REVENUE_ID = S.REVENUE_ID ";
               sCmd.CommandText = Query;
               sCmd.Parameters.AddWithValue("@CompId", CompId);
               DataTable dtd = new DataTable();
               drSno = sCmd.ExecuteReader();
               dtd.Load(drSno);
               sCmd.Parameters.RemoveAt("@CompId");
               // When no settlement mode row matches, REV_ID is saved as an empty string.
               if (dtd.Rows.Count > 0)
               {
                   vRRevID = dtd.Rows[0]["REVENUE_ID"].ToString().Trim();
                   vRRevNm = dtd.Rows[0]["REVENUE_NM"].ToString().Trim();
               }
               // Both counters are incremented before use, for example SNO 41 and DISP_SNO 7 with
               // prefix "X" give TRN_NO 42, DISP_SNO 8 and GS_NO "X8".
               vRRevTrNo = Convert.ToInt32(dtCB.Rows[0]["TRN_NO"].ToString());
               vRRevTrNo1 = Convert.ToInt32(dtCB.Rows[0]["DISPLAY_BILL_NO"].ToString());
               vPrf = dtCB.Rows[0]["PRF"].ToString().Trim();
               vRRevTrNo = vRRevTrNo + 1;
               vRRevTrNo1 = vRRevTrNo1 + 1;
               // The guest name is cut to its first 40 characters and this shortened name is also
               // used in NARRATION.
               if (vGstNm.Length > 40)
                   vGstNm = vGstNm.Substring(0, 40);
               Hashtable htJournal = new Hashtable();
               htJournal.Add("COMPANY_ID", CompId);
               htJournal.Add("MISC_TY_ID", vMiscType);
               // Keys starting with "#" have the "#" stripped before use, so here every value,
               // marked or not, is sent as a typed parameter.
               htJournal.Add("#TRN_NO", vRRevTrNo);
               htJournal.Add("DISP_SNO", vRRevTrNo1);
               htJournal.Add("C_BY", UserId);
               htJournal.Add("C_DT", vCreatedDT);
               htJournal.Add("GS_NO", vPrf + vRRevTrNo1);
               htJournal.Add("G_Nm", vGstNm);
               htJournal.Add("#c1_ind", 1);
               htJournal.Add("TRN_DT", AccDt);
               htJournal.Add("RESERVE_NO", ReserveNo);
               htJournal.Add("DRCR_IND", vDrcr);
               htJournal.Add("REV_ID", vRRevID);
               htJournal.Add("SETL_MODE_ID", vUserLogin);
               htJournal.Add("NARRATION", "Res# " + ReserveNo + " " + vGstNm);
               htJournal.Add("AMT", AdvAmt);
               htJournal.Add("UPDATE_BY", UserId);
               htJournal.Add("UPDATE_DT", vCreatedDT);
               htJournal.Add("#STATUS_IND", 1);
               htJournal.Add("Currency_Id", BsCur.Trim());
               StringBuilder sbCols = new StringBuilder();
               StringBuilder sbVals = new StringBuilder();
               ArrayList alParams = new ArrayList();
               // Hashtable enumeration order is not insertion order, but columns, placeholders and
               // parameters are appended in the same pass, so they stay aligned.
               foreach (DictionaryEntry de in htJournal)
               {
                   string vCol = de.Key.ToString().Replace("#", "");
                   if (sbCols.Length > 0)
                   {
                       sbCols.Append(",");
                       sbVals.Append(",");
                   }
                   sbCols.Append(vCol);
                   sbVals.Append("@" + vCol);
                   // A null value is sent as DBNull so the column is stored as NULL.
                   sCmd.Parameters.AddWithValue("@" + vCol, de.Value ?? (object)DBNull.Value);
                   alParams.Add("@" + vCol);
               }
               Query = "INSERT INTO FO_MISC_TRN(" + sbCols.ToString() + ") VALUES (" + sbVals.ToString() + ")";

               sCmd.CommandText = Query;
               // The finally block removes every parameter this insert added, even if
               // ExecuteNonQuery throws, so the caller's command is not left with stale
               // parameters.
               try
               {
                   sCmd.ExecuteNonQuery();
               }
               finally
               {
                   foreach (string vParam in alParams)
                   {
                       sCmd.Parameters.RemoveAt(vParam);
                   }
               }

               // The serial row is updated only after the insert succeeds, so an exception during
               // the insert leaves the stored counters unchanged.
               Hashtable htJournalBul = new Hashtable();
               htJournalBul.Add("SNO", vRRevTrNo);
               htJournalBul.Add("DISP_SNO", vRRevTrNo1);
               // Single quotes in the company id are doubled because this condition is embedded as
               // literal text in the UPDATE.
               Query = "COMPANY_ID ='" + CompId.Trim().Replace("'", "''") + "' "
                   + "AND MISC_TY_ID = '" + vMiscType + "'";
               Query = wsInit.cDbUntility.wUpdateQry("FO_MISC_SNO", htJournalBul, Query);
               sCmd.CommandText = Query;
               sCmd.ExecuteNonQuery();
           }
       }

       /// <summary>
       /// Builds INSERT text from a Hashtable. A key starting with "#" marks a value written raw,
       /// and any other value is quoted with its single quotes doubled. With RetQuery empty,
       /// {"NAME":"O'Neil","#QTY":5} gives INSERT INTO T(NAME,QTY) VALUES ('O''Neil',5), in
       /// Hashtable order. With RetQuery set, its column list is reused and one more value row is
       /// appended.
       /// </summary>
       public static string Insert_DataBulk(string strTableName, Hashtable hTable, string RetQuery)
       {
           string[] vcolumns;
           string vKey, vValues;
           string retsqlstring;
           string vInputColumn = "";
           string colval = "";
           string cond = "";
           StringBuilder sb = new StringBuilder();
           string cbVal = "";
           if (RetQuery != "")
           {
               // The column names are the text between the first "(" and the next ")" of RetQuery,
               // for example "INSERT INTO T(A,B) VALUES (...)" yields A and B.
               colval = RetQuery.Substring((RetQuery.IndexOf("(")));
               colval = colval.Substring(1, (colval.IndexOf(")") - 1));
               colval = colval.Replace(")", "");
               vcolumns = colval.Split(',');
           }
           else
           {
               // Without RetQuery the raw keys are used, including any "#" prefix, so the direct
               // lookup below finds them and cond becomes "#".
               vcolumns = new string[hTable.Count];
               int cln = 0;
               foreach (DictionaryEntry de in hTable)
               {
                   vcolumns[cln] = de.Key.ToString().Trim();
                   cln++;
               }
           }

           for (int el = 0; el < vcolumns.Length; el++)
           {
               vKey = vcolumns[el].ToString();
               cbVal = "#" + vcolumns[el].ToString();
               cond = vKey.Substring(0, 1);

               // A plain key is tried first, then the same name with "#" in front. If neither
               // holds a non-null value, the column is written as NULL.
               if (hTable[vKey] != null)
               {
                   vValues = hTable[vKey].ToString();
               }
               else if (hTable[cbVal] != null)
               {
                   vValues = hTable[cbVal].ToString();
                   cond = cbVal.Substring(0, 1);
               }

               else vValues = null;

               vKey = vKey.Replace("#", "");
               // An empty column list means this is the first column, so no leading comma is added
               // to either list.
               if (vInputColumn.Trim() == "")
               {
                   // Raw ("#") values are appended exactly as given, with no quoting or escaping.
                   if (cond.Trim() == "#")
                   {
                       if (vValues != null)
                       {
                           vInputColumn = vKey;
                           if (vValues == "") vValues = "";
                           colval = vValues;
                       }
                       else
                       {
                           vInputColumn = vKey;
                           colval = "NULL";
                       }
                   }
                   else
                   {
                       if (vValues != null)
                       {
                           vInputColumn = vKey;
                           if (vValues == "") vValues = "";
                           colval = "'" + vValues.Replace("'", "''") + "'";
                       }
                       else
                       {
                           vInputColumn = vKey;
                           colval = "NULL";
                       }
                   }
               }
               else
               {
                   if (cond.Trim() == "#")
                   {
                       if (vValues != null)
                       {
                           vInputColumn = vInputColumn + "," + vKey;
                           if (vValues == "") vValues = "";
                           colval = colval + "," + vValues;
                       }
                       else
                       {
                           vInputColumn = vInputColumn + "," + vKey;
                           if (vValues == "") vValues = "";
                           colval += ",NULL";
                       }
                   }
                   else
                   {
                       if (vValues != null)
                       {
                           vInputColumn = vInputColumn + "," + vKey;
                           if (vValues == "") vValues = "";
                           colval = colval + ",'" + vValues.Replace("'", "''") + "'";
                       }
                       else
                       {
                           vInputColumn = vInputColumn + "," + vKey;
                           if (vValues == "") vValues = "";
                           colval += ",NULL";
                       }
                   }
               }
           }
           // With RetQuery set, the result is RetQuery plus ",(values)", which adds a row to the
           // existing multi-row INSERT.
           if (RetQuery == "")
           {
               sb.Append("INSERT INTO ");
               sb.Append(strTableName);
               sb.Append("(");
               sb.Append(vInputColumn);
               sb.Append(")");
               sb.Append(" VALUES ");
               sb.Append("(");
               sb.Append(colval);
               sb.Append(")");
               retsqlstring = sb.ToString();
           }
           else
           {
               sb.Append("(");
               sb.Append(colval);
               sb.Append(")");
               retsqlstring = sb.ToString();
               retsqlstring = RetQuery + "," + retsqlstring;
           }
           return retsqlstring;
       }
       /// <summary>
       /// The input is first reduced to ASCII. Tokens are removed only when checkForSQLInjection
       /// flags it, so "a-b" is returned unchanged, while "Select 1; --x" becomes "Select 1 x".
       /// Keywords such as "select" only trigger the removal and are not removed themselves.
       /// </summary>
       public string RemoveSQLInjectionChar(string userInput, ref string ErrMsg)
       {
           try
           {
               userInput = StripUnicodeCharactersFromString(userInput);
               bool Results = checkForSQLInjection(userInput);
               if (Results)
               {
                   string[] SQLCharArray = new string[] { "--", ";--", ";", "/*", "*/", "@@", "'" };
                   for (int index = 0; index <= SQLCharArray.Length - 1; index++)
                   {
                       userInput = userInput.Replace(SQLCharArray[index], "");
                   }
               }
           }
           catch (Exception ex)
           {
               ErrMsg = "Error in SQL Injection: " + userInput;
           }
           return userInput;
       }
       /// <summary>
       /// Same flow as RemoveSQLInjectionChar but with a wider removal list of brackets, backslash
       /// and most punctuation, so "O'Hara-Smith" becomes "OHaraSmith". Unflagged input still keeps
       /// all its characters.
       /// </summary>
       public string RemoveSQLInjectionCharAll(string userInput, ref string ErrMsg)
       {
           try
           {
               userInput = StripUnicodeCharactersFromString(userInput);
               // Validate the USER INPUT for SQL Injection Code
               bool Results = checkForSQLInjection(userInput);
               if (Results)
               {
                   string[] SQLCharArray = new string[] { "--", ";--", ";", "/*", "*/", "@@", "'", "(", "\\", "@>", "@<", ";", ":", "#", "!", ")", "-", "+", "=", "&", "^", "%", "$" };
                   for (int index = 0; index <= SQLCharArray.Length - 1; index++)
                   {
                       userInput = userInput.Replace(SQLCharArray[index], "");
                   }
               }
           }
           catch (Exception ex)
           {
               ErrMsg = "Error in SQL Injection: " + userInput;
           }
           return userInput;
       }

       /// <summary>
       /// Removes every character above U+007F, so "café" becomes "caf".
       /// </summary>
       public static string StripUnicodeCharactersFromString(string inputValue)
       {
           return System.Text.RegularExpressions.Regex.Replace(inputValue, @"[^\u0000-\u007F]", string.Empty);
       }

       /// <summary>
       /// Returns true when any listed token appears anywhere in the input, ignoring case. Matching
       /// is by substring, so ordinary words such as "Trend" (contains "end") or "Selection" are
       /// flagged.
       /// </summary>
       private bool checkForSQLInjection(string userInput)
       {
           bool isSQLInjection = false;
           string[] checkstring = new string[] {"--",";--",";","/*", "*/","@@","'", "char", "nchar", "varchar","nvarchar","alter","begin", "cast", "create", "cursor", "declare", 
											"delete", "drop", "end", "exec", "execute", "fetch", "insert", "kill", "select", "sys", "sysobjects", "syscolumns", "table", "update"};
           // Doubling single quotes does not change whether "'" is found, so the result matches a
           // check on the raw input.
           string CheckString = userInput.Replace("'", "''");
           // check whether the text contains restricted characters            
           for (int i = 0; i <= checkstring.Length - 1; i++)
           {
               if ((CheckString.IndexOf(checkstring[i], StringComparison.OrdinalIgnoreCase) >= 0))
               {
                   isSQLInjection = true;
               }
           }
           return isSQLInjection;
       }

       /// <summary>
       /// Mode "N" uses print type "R2" and mode "C" uses "C1". Any other mode does nothing, and an
       /// empty or table-less data set leaves the HTML string empty.
       /// </summary>
       public void fnSendMail(string RNo, string ResMode, string crCompanyID, string crGdsCode, string CurDateTime, string ConString, SqlCommand sCmdNew, string HotelCode)
       {

           try
           {
               string HTMLString = "";
               DataSet dsResvConf;

               if (ResMode == "N")
               {
                   dsResvConf = fnFoResvConfPrintDet(RNo, crCompanyID, CurDateTime, "R2", "R", ResMode, crGdsCode, ConString, sCmdNew);

                   if (dsResvConf != null)
                   {
                       if (dsResvConf.Tables.Count > 0)
                       {
                           HTMLString = fnGetComHtmlString(dsResvConf, "", RNo, "", "R2", sCmdNew, CurDateTime, crCompanyID, RNo, "R2", HotelCode, crGdsCode);
                       }
                   }
               }
               else if (ResMode == "C")
               {
                   dsResvConf = fnFoResvConfPrintDet(RNo, crCompanyID, CurDateTime, "C1", "R", ResMode, crGdsCode, ConString, sCmdNew);

                   if (dsResvConf != null)
                   {
                       if (dsResvConf.Tables.Count > 0)
                       {
                           HTMLString = fnGetComHtmlString(dsResvConf, "", RNo, "", "C1", sCmdNew, CurDateTime, crCompanyID, RNo, "C1", HotelCode, crGdsCode);
                       }
                   }
               }

           }
           catch (Exception ex)
           {
               try
               {

                   fnSaveTraceRecord_Failure(crCompanyID, HotelCode, crGdsCode, ResMode, ConString, default(DateTime), 0, Convert.ToInt64(RNo), "", "", "Send Mail Failed", "Mail Not Sent");
               }
               catch (Exception ex1)
               {
               }
           }
       }

    }

}
