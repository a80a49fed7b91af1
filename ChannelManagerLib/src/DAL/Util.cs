/*
 * Turns column-to-value Hashtables into SQL INSERT and UPDATE text, builds simple SELECT and
 * DELETE strings, and reads typed values out of DataRows with defaults for DBNull. Each Hashtable
 * key is a column name, and a leading '#' marks the value to be written unquoted, as a number or
 * expression, instead of wrapped in single quotes. Column names and values are gathered in the
 * same pass over the table, so they stay paired even though Hashtable enumeration order is not the
 * order the keys were added. Values are copied into the SQL as given; ReplaceQuote is a separate
 * call that doubles single quotes.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Data;

namespace ChannelManagerLib.DAL
{
    public class Util
    {
       /// <summary>
       /// Builds "INSERT INTO table(cols) VALUES (vals)" from hTable, where a null value becomes
       /// the literal NULL. For example, {"#Id":5, "Name":"Bob"} gives columns Id,Name and values
       /// 5,'Bob', in whichever order the Hashtable enumerates them. Every key must be non-empty,
       /// because the first character is read to get the type marker.
       /// </summary>
       public static string Insert_Data(string strTableName, Hashtable hTable)
        {
            string strInsertSql;
            /*Parameters used in function*/
                string ColName="";
                string ColType="";
                string ColNo="";
                string strData="";
                string strPriKeyFld ="";
            /*Parameters used in function*/

            System.Text.StringBuilder StrBui=new System.Text.StringBuilder();
            // strPriKeyFld holds the comma-separated column list, despite its name. An empty
            // strPriKeyFld is what marks the first column, so the first column written gets no
            // leading comma.
            foreach(System.Collections.DictionaryEntry col in hTable)
            {
                ColName =col.Key.ToString();
                if(col.Value !=null)
                {
                    ColNo = col.Value.ToString();
                }
                else
                {
                    ColNo = null;
                }
                // Only a '#' at position 0 switches to unquoted output. Replace then removes every
                // '#' from the name, not just the prefix.
                ColType = ColName.Substring(0,1);
                ColName = ColName.Replace("#","");

                if(strPriKeyFld.Trim() =="")
                {
                    if(ColType.Trim() =="#")
                    {
                        // For a first entry with a null value, the column name is not recorded and
                        // strPriKeyFld stays empty. The next entry then takes the first-column
                        // branch again and overwrites strData.
                        if(ColNo !=null)
                        {
                            strPriKeyFld = ColName;
                            if (ColNo == "")
                                ColNo = "";
                            strData = 	ColNo;
                        }
                        else
                        {
                            strData = 	"NULL";
                        }
                    }
                    else
                    {
                        if(ColNo !=null)
                        {
                            strPriKeyFld = ColName;
                            if (ColNo == "")
                                ColNo = "";
                            strData = "'" + ColNo + "'";
                        }
                        else
                        {
                            strData = "NULL";
                        }					
                    }
                }
                else
                {
                    // From the second column onward, the name is always appended, and a null value
                    // adds ",NULL".
                    if(ColType.Trim() =="#")
                    {
                        if(ColNo !=null)
                        {
                            strPriKeyFld = strPriKeyFld + "," + ColName;
                            if (ColNo == "")
                                ColNo = "";
                            strData = strData + "," + ColNo;
                        }
                        else
                        {
                            strPriKeyFld = strPriKeyFld + "," + ColName;
                            if (ColNo == "")
                                ColNo = "";
                            strData	 = strData + ",NULL";
                        }
                    }
                    else
                    {
                        if(ColNo !=null)
                        {
                            strPriKeyFld = strPriKeyFld + "," + ColName;
                            if (ColNo == "")
                                ColNo = "";
                            strData = strData + ",'" + ColNo + "'";
                        }
                        else
                        {
                            strPriKeyFld = strPriKeyFld + "," + ColName;
                            if (ColNo == "")
                                ColNo = "";
                            strData= strData + ",NULL";
                        }

                    }
                }

               
            }
            StrBui.Append("INSERT INTO ");
            StrBui.Append(strTableName);
            StrBui.Append("(");
            StrBui.Append(strPriKeyFld);
            StrBui.Append(")");
            StrBui.Append(" VALUES ");
            StrBui.Append("(");
            StrBui.Append(strData);
            StrBui.Append(")");
            strInsertSql = StrBui.ToString();
            return strInsertSql;
        }
        /// <summary>
        /// Doubles each single quote, so O'Neil becomes O''Neil, which a SQL string literal reads
        /// back as one quote. It throws on a null input.
        /// </summary>
        public static string ReplaceQuote(string strData)
        {
            return(strData.Replace("'","''"));	
        }
        /// <summary>
        /// Builds "UPDATE table SET col=val,... WHERE cond". '#' columns are written as col=val and
        /// others as col= 'val', while null becomes NULL. For example, {"#Qty":3, "Note":null} with
        /// "Id=1" gives "UPDATE T SET Qty=3,Note= NULL WHERE Id=1", though the pair order follows
        /// the Hashtable. strWhereCond is appended verbatim, so an empty one leaves a bare trailing
        /// WHERE.
        /// </summary>
        public static string Update_Data(string strTableName, Hashtable hTable,string strWhereCond)
        {
            string strUpdateSql;
            /*Parameters used in function*/
            string ColName="";
            string ColType="";
            string ColNo="";
            string strData="";
            string strPriKeyFld ="";
            /*Parameters used in function*/

            System.Text.StringBuilder StrBui=new System.Text.StringBuilder();
            foreach(System.Collections.DictionaryEntry col in hTable)
            {
                ColName =col.Key.ToString();
                if(col.Value !=null)
                {
                    ColNo = col.Value.ToString();
                }
                else
                {
                    ColNo = null;
                }
                ColType = ColName.Substring(0,1);
                ColName = ColName.Replace("#","");

                // Here an empty strData marks the first pair. Every first-pair branch writes a
                // non-empty string, so later pairs always get a comma before them.
                if(strData.Trim() =="")
                {
                    if(ColType.Trim() =="#")
                    {
                        if(ColNo !=null)
                        {
                            strData = 	ColName + "=" +ColNo;
                        }
                        else
                        {
                            strData = 	ColName + "=NULL" ;
                        }
                    }
                    else
                    {
                        if(ColNo !=null)
                        {
                            strData = 	ColName + "= '" +ColNo + "'";
                        }
                        else
                        {
                            strData = 	ColName + "= NULL" ;
                        }					
                    }
                }
                else
                {
                    if(ColType.Trim() =="#")
                    {
                        strPriKeyFld = strPriKeyFld + "," + ColName;

                        if(ColNo !=null)
                        {
                            strData = strData + "," + ColName + "=" +ColNo;	
                        }
                        else
                        {
                            strData = strData + "," + ColName + "=NULL";
                        }
                    }
                    else
                    {
                        strPriKeyFld = strPriKeyFld + "," + ColName;

                        if(ColNo !=null)
                        {
                            strData		 = strData + "," + ColName + "= '" +ColNo + "'";
                        }
                        else
                        {
                            strData		 = strData + "," + ColName +"= NULL";
                        }

                    }
                }
            }

            StrBui.Append("UPDATE ");
            StrBui.Append(strTableName);
            StrBui.Append(" SET ");
            StrBui.Append(strData);
            StrBui.Append(" WHERE ");
            StrBui.Append(strWhereCond);
            strUpdateSql = StrBui.ToString();
            return strUpdateSql;
        }

        /// <summary>
        /// Returns a fixed HTML fragment that shows a red asterisk.
        /// </summary>
        public static string Ast()
        {
            string strAst="<span><font color=red>*</font></span>";
            return strAst;
        }

        /// <summary>
        /// Both strings are pure concatenation, and the WHERE text goes in exactly as passed.
        /// </summary>
        public static string selectQuery(string tblNM, string strWhere)
        {
            string strSelSql;
            strSelSql = "Select * from " + tblNM + " Where " + strWhere;
            return strSelSql;
        }

        public static string deleteQuery(string tblNM, string strWhere)
        {
            string strDelSql;
            strDelSql = "DELETE FROM " + tblNM + " WHERE " + strWhere;  
            return strDelSql;
        }
        /// <summary>
        /// Returns "" for DBNull. Otherwise it does a direct cast, so a non-string column such as
        /// an int throws InvalidCastException instead of being converted.
        /// </summary>
        public static string GetValue(DataRow row, string fieldName)
        {
            if (!DBNull.Value.Equals(row[fieldName]))
                return (string)row[fieldName];
            else
                return "";
        }
        /// <summary>
        /// Returns 0 for DBNull. Convert.ToInt32 rounds a decimal or double to the nearest integer
        /// with ties to even, so 2.5 gives 2 and 3.5 gives 4, and it throws if the value is out of
        /// Int32 range.
        /// </summary>
        public static int GetDecValue(DataRow row, string fieldName)
        {
            if (!DBNull.Value.Equals(row[fieldName]))
                return Convert.ToInt32(row[fieldName]);
            else
                return 0;
        }
        /// <summary>
        /// DateTime.MinValue stands for DBNull here, so callers must test for MinValue to tell a
        /// missing date from a real one.
        /// </summary>
        public static DateTime GetDateValue(DataRow row, string fieldName)
        {
            if (!DBNull.Value.Equals(row[fieldName]))
                return Convert.ToDateTime(row[fieldName]);
            else
                return DateTime.MinValue;
        }
        /// <summary>
        /// Parses with the current culture's rules and throws FormatException on text it cannot
        /// read. In "MM/dd/yyyy" the slash is the culture's date separator, so the output can use
        /// '.' or '-' under other cultures.
        /// </summary>
        public static string getformatteddate(string str)
        {
            string strformatteddate;
            DateTime dandconv;

            // This empty DateTime is overwritten on the next line and never read.
            dandconv = new DateTime();
            dandconv = Convert.ToDateTime(str);

            strformatteddate = dandconv.ToString("MM/dd/yyyy");

            return strformatteddate;

        }
        /// <summary>
        /// Works like Insert_Data, but supports building a multi-row insert over repeated calls.
        /// With an empty RetQuery it returns a full INSERT; otherwise it returns RetQuery +
        /// ",(vals)". Passing the result of "INSERT INTO T(a,b) VALUES ('x',1)" plus the next row
        /// gives "...VALUES ('x',1),('y',2)". Later calls drop their column list, so each row's
        /// values must enumerate in the same column order as the first call.
        /// </summary>
        public static string Insert_DataBulk(string strTableName, Hashtable hTable, string RetQuery)
        {
            string strInsertSql;
            /*Parameters used in function*/
            string ColName = "";
            string ColType = "";
            string ColNo = "";
            string strData = "";
            string strPriKeyFld = "";
            /*Parameters used in function*/

            System.Text.StringBuilder StrBui = new System.Text.StringBuilder();
            foreach (System.Collections.DictionaryEntry col in hTable)
            {
                ColName = col.Key.ToString();
                if (col.Value != null)
                {
                    ColNo = col.Value.ToString();
                }
                else
                {
                    ColNo = null;
                }
                ColType = ColName.Substring(0, 1);
                ColName = ColName.Replace("#", "");

                if (strPriKeyFld.Trim() == "")
                {
                    if (ColType.Trim() == "#")
                    {
                        if (ColNo != null)
                        {
                            strPriKeyFld = ColName;
                            if (ColNo == "")
                                ColNo = "";
                            strData = ColNo;
                        }
                        else
                        {
                            // Unlike Insert_Data, a first entry with a null value still records
                            // its column name, so the first column is never lost.
                            strPriKeyFld = ColName;
                            strData = "NULL";
                        }
                    }
                    else
                    {
                        if (ColNo != null)
                        {
                            strPriKeyFld = ColName;
                            if (ColNo == "")
                                ColNo = "";
                            strData = "'" + ColNo + "'";
                        }
                        else
                        {
                            strPriKeyFld = ColName;
                            strData = "NULL";
                        }
                    }
                }
                else
                {
                    if (ColType.Trim() == "#")
                    {
                        if (ColNo != null)
                        {
                            strPriKeyFld = strPriKeyFld + "," + ColName;
                            if (ColNo == "")
                                ColNo = "";
                            strData = strData + "," + ColNo;
                        }
                        else
                        {
                            strPriKeyFld = strPriKeyFld + "," + ColName;
                            if (ColNo == "")
                                ColNo = "";
                            strData = strData + ",NULL";
                        }
                    }
                    else
                    {
                        if (ColNo != null)
                        {
                            strPriKeyFld = strPriKeyFld + "," + ColName;
                            if (ColNo == "")
                                ColNo = "";
                            strData = strData + ",'" + ColNo + "'";
                        }
                        else
                        {
                            strPriKeyFld = strPriKeyFld + "," + ColName;
                            if (ColNo == "")
                                ColNo = "";
                            strData = strData + ",NULL";
                        }

                    }
                }


            }
            // Only the empty string takes the INSERT path, so a null RetQuery goes to the append
            // branch and the result starts with ",(".
            if(RetQuery=="")
            { 
            StrBui.Append("INSERT INTO ");
            StrBui.Append(strTableName);
            StrBui.Append("(");
            StrBui.Append(strPriKeyFld);
            StrBui.Append(")");
            StrBui.Append(" VALUES ");
            StrBui.Append("(");
            StrBui.Append(strData);
            StrBui.Append(")");
            strInsertSql = StrBui.ToString();
            }
            else
            {
                StrBui.Append("(");
                StrBui.Append(strData);
                StrBui.Append(")");
                strInsertSql = StrBui.ToString();
                strInsertSql=RetQuery+ "," + strInsertSql;
            }
            return strInsertSql;
        }

        
    }
}
