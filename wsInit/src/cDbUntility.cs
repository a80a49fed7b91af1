using System;
using System.Collections;
using System.Text;

namespace wsInit
{
    /// <summary>
    /// Builds the INSERT and UPDATE statements from a Hashtable of column names and values.
    /// A column whose name begins with '#' takes its value as written (numbers, GETDATE(), ...);
    /// every other value is quoted as a string with its quotes doubled. A null value is NULL.
    /// </summary>
    public static class cDbUntility
    {
        public static string wInsertQry(string strTableName, Hashtable htTable)
        {
            string strColumn = "";
            string strColumns = "";
            string strValues = "";

            StringBuilder strQry = new StringBuilder();
            foreach (DictionaryEntry de in htTable)
            {
                strColumn = de.Key.ToString();
                string sData = wValue(strColumn, de.Value);
                strColumn = strColumn.Replace("#", "");
                if (strColumns == "")
                {
                    strColumns = strColumn;
                    strValues = sData;
                }
                else
                {
                    strColumns = strColumns + "," + strColumn;
                    strValues = strValues + "," + sData;
                }
            }
            strQry.Append("INSERT INTO ");
            strQry.Append(strTableName);
            strQry.Append("(");
            strQry.Append(strColumns);
            strQry.Append(")");
            strQry.Append(" VALUES ");
            strQry.Append("(");
            strQry.Append(strValues);
            strQry.Append(")");
            return strQry.ToString();
        }

        public static string wUpdateQry(string strTableName, Hashtable htTable, string strWhereCond)
        {
            string strColumn = "";
            string strValues = "";

            StringBuilder strQry = new StringBuilder();
            foreach (DictionaryEntry de in htTable)
            {
                strColumn = de.Key.ToString();
                string sData = wValue(strColumn, de.Value);
                strColumn = strColumn.Replace("#", "");
                if (strValues == "")
                    strValues = strColumn + "=" + sData;
                else
                    strValues = strValues + "," + strColumn + "=" + sData;
            }
            strQry.Append("UPDATE ");
            strQry.Append(strTableName);
            strQry.Append(" SET ");
            strQry.Append(strValues);
            if (strWhereCond != null && strWhereCond.Trim().Length > 0)
            {
                strQry.Append(" WHERE ");
                strQry.Append(strWhereCond);
            }
            return strQry.ToString();
        }

        // The SQL text of one value: raw for a '#' column (NULL when empty), else a quoted string.
        private static string wValue(string strColumn, object oValue)
        {
            if (oValue == null || oValue == DBNull.Value)
                return "NULL";
            string sData = oValue.ToString();
            if (strColumn.StartsWith("#"))
                return sData.Trim().Length > 0 ? sData : "NULL";
            return "'" + sData.Replace("'", "''") + "'";
        }
    }
}
