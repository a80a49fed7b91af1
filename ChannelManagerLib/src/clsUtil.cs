/*
 * Helper that reports whether a DataSet holds a table of a given name, comparing names after
 * upper-casing and trimming.
 */
using System;
using System.Data;

namespace ChannelManagerLib
{
    static class clsUtil
    {
        /// <summary>
        /// Stops at the first match, so " orders" matches a table named "Orders"; a DataSet with no
        /// tables gives false.
        /// </summary>
        public static bool wsFindTable(DataSet cDs, string tNm)
        {
            bool tableFound = false;
            foreach (DataTable Dtbl in cDs.Tables)
            {
                if (Dtbl.TableName.ToUpper().Trim() == tNm.ToUpper().Trim())
                {
                    tableFound = true;
                    break;
                }
            }

            return tableFound;
        }
    }
}
