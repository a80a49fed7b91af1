/*
 * Builds SQL text for INSERT, UPDATE, SELECT and DELETE statements by string concatenation, and
 * reads typed values out of DataRows with DBNull mapped to a default. Insert_Data and Update_Data
 * take a Hashtable of column names to values. A key that starts with # marks a value written
 * without quotes and has the # stripped from the column name, other values are wrapped in single
 * quotes, and null values become NULL.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.Data.SqlClient;
namespace WinINT100
{
	/// <summary>
	/// Summary description for Util.
	/// </summary>
	public class Util
	{
		/// <summary>
		/// Columns and values are appended in the same pass over the Hashtable, so their positions
		/// match even though Hashtable enumeration order is not fixed. For example, #Qty mapped to
		/// 5 and Name mapped to Pen can give INSERT INTO T(Qty,Name) VALUES (5,'Pen').
		/// </summary>
		public static string Insert_Data(string strTableName,Hashtable hTable)
		{
			string columnName="";
			string strValue="";
			string strWithSH="";
			string strColumns="";
			string strValues="";
			System.Text.StringBuilder strInsert=new System.Text.StringBuilder();
			foreach(System.Collections.DictionaryEntry et in hTable)
			{				
				columnName=et.Key.ToString();
				if(et.Value !=null)
				{
				strValue=et.Value.ToString();
				}
				else
				{
					strValue=null;
				}
				
				
				// Only the first character is checked for #, but Replace removes every # in the
				// name, and an empty key makes Substring throw ArgumentOutOfRangeException.
				strWithSH=columnName.Substring(0,1);
				columnName=columnName.Replace("#","");
				// The first entry starts the lists without a leading comma, and each later entry
				// is prefixed with one.
				if(strColumns.Trim()=="")
				{
					if(strWithSH.Trim()=="#")
					{
						if(strValue!=null)
						{
							strColumns=columnName;
							if(strValue=="")
								strValue="";
							strValues=strValue;
						}
						else
						{
							strValues="NULL";
						}
					}
					else
					{
						if(strValue!=null)
						{
							strColumns=columnName;
							if(strValue=="")
								strValue="";
							strValues="'"+strValue+"'";
						}
						else
						{
							strValues="NULL";
						}
					}
				}
				else
				{
					if(strWithSH.Trim()=="#")
					{
						if(strValue!=null)
						{
							strColumns=strColumns+","+columnName;
							if(strValue=="")
								strValue="";
							strValues=strValues+","+strValue;
						}
						else
						{
							strColumns=strColumns+","+columnName;
							if(strValue=="")
								strValue="";
							strValues+=",NULL";
						}
					}
					else
					{
						if(strValue!=null)
						{
							strColumns=strColumns+","+columnName;
							if(strValue=="")
								strValue="";
							strValues=strValues+",'"+strValue+"'";
						}
						else
						{
							strColumns=strColumns+","+columnName;
							if(strValue=="")
								strValue="";
							strValues+=",NULL";
						}
					}
				}
			}
			strInsert.Append("INSERT INTO "); 
			strInsert.Append(strTableName); 
			strInsert.Append("(");
			strInsert.Append(strColumns);
			strInsert.Append(")");
			strInsert.Append(" VALUES ");
			strInsert.Append("(");
			strInsert.Append(strValues);
			strInsert.Append(")");
			string strInsertData=strInsert.ToString();
			return strInsertData;
		}
		public static string ReplaceQuote(string strData)
		{
			
			string strBack="";
			// Each single quote is doubled so the value can sit inside a quoted SQL literal, so
			// it's becomes it''s.
			strBack=strData.Replace("'","''");
			return strBack;		
		}
		
		/// <summary>
		/// Keys a mapped to x and #b mapped to 3 can produce UPDATE T SET a= 'x',b=3 WHERE cond.
		/// strWhereCond is appended unchanged, so an empty condition leaves a bare WHERE.
		/// </summary>
		public static string Update_Data(string strTableName,Hashtable hTable,string strWhereCond)
		{
			string columnName="";
			string strValue="";
			string strWithSH="";
			string strColumns="";
			string strValues="";
			System.Text.StringBuilder strUpdate=new System.Text.StringBuilder();
			foreach(System.Collections.DictionaryEntry et in hTable)
			{				
				columnName=et.Key.ToString();
				if(et.Value !=null)
				{
					strValue=et.Value.ToString();
				}
				else
				{
					strValue=null;
				}
				strWithSH=columnName.Substring(0,1);
				columnName=columnName.Replace("#","");
				// The SET list is empty only before the first entry, so this test decides whether
				// a comma separator is needed.
				if(strValues.Trim()=="")
				{
					if(strWithSH.Trim()=="#")
					{
						if(strValue!=null)
						{
							strValues=columnName+"="+strValue;
						}
						else
						{
							strValues=columnName+"=NULL";
						}
					}
					else
					{
						if(strValue!=null)
						{
							strValues=columnName+"= '"+strValue+"'";
						}
						else
						{
							strValues=columnName+"= NULL";
						}
					}
				}
				else
				{
					if(strWithSH.Trim()=="#")
					{
						strColumns=strColumns+","+columnName;
						if(strValue!=null)
						{
							strValues=strValues+","+columnName+"="+strValue;
						}
						else
						{
							strValues=strValues+","+columnName+"=NULL";
						}
					}
					else
					{
						strColumns=strColumns+","+columnName;
						if(strValue!=null)
						{
							strValues=strValues+","+columnName+"= '"+strValue+"'";
						}
						else
						{
							strValues=strValues+","+columnName+"= NULL";
						}
					}
				}
			}
			strUpdate.Append("UPDATE "); 
			strUpdate.Append(strTableName); 
			strUpdate.Append(" SET ");
			strUpdate.Append(strValues);
			strUpdate.Append(" WHERE "); 
			strUpdate.Append(strWhereCond);
			string strUpdateData=strUpdate.ToString();
			return strUpdateData;
			
		}
		
		//@@@@@@@@@@@@@Mandatory Sign @@@@@@@@@@@@@
		public static string Ast()
		{
			// Returns an HTML fragment that shows a red asterisk.
			return "<span><font color=red>*</font></span>";
		}
		
		//@@@@@@@@@@@@@Select All @@@@@@@@@@@@@
		public static string selectQuery(string tblNM,string strWhere)
		{
			// strWhere is required, since an empty one yields a query ending in a bare Where.
			string strQuery="Select * from "+tblNM+" Where "+ strWhere;
			return strQuery;
		}
		
		
		public static string deleteQuery(string tblNM,string strWhere)
		{
			string deleteQuery="DELETE FROM "+tblNM+" WHERE "+strWhere;
			return deleteQuery;
		}
		
		
		//@@@@@@@@@@@@@Get value From Datarow @@@@@@@@@@@@@
		public static string GetValue(DataRow row,string fieldName)
		{
			// The non-null value is cast, not converted, so a non-string column such as an int
			// throws InvalidCastException.
			if(!System.DBNull.Value.Equals(row[fieldName]))
				return (string)row[fieldName];
			else
				return "";
		}

        //@@@@@@@@@@@@@Get value From Datarow @@@@@@@@@@@@@
        public static int GetDecValue(DataRow row, string fieldName)
		{
			// Convert.ToInt32 rounds decimal values to the nearest integer with halves going to
			// the even number, so 2.5 gives 2 and 3.5 gives 4, while DBNull gives 0.
			if(!System.DBNull.Value.Equals(row[fieldName]))
				return Convert.ToInt32(row[fieldName]);
			else
				return 0;
		}
        //@@@@@@@@@@@@@Get date value From Datarow @@@@@@@@@@@@@
        public static DateTime GetDateValue(DataRow row, string fieldName)
		{
			// DBNull maps to DateTime.MinValue, which callers can test for as the empty date.
			if(!System.DBNull.Value.Equals(row[fieldName]))
				return Convert.ToDateTime(row[fieldName]);
			else
                return DateTime.MinValue;
		}

        public static string getformatteddate(string str)
        {
            string strdtForm;
            DateTime fromdt = default(DateTime);
            // Parsing follows the current culture, and the / characters in the output are replaced
            // by that culture's date separator; an unparseable string throws FormatException.
            fromdt = Convert.ToDateTime(str);
            strdtForm = (fromdt.ToString("MM/dd/yyyy"));
            return strdtForm;
        }
		
	}
}
