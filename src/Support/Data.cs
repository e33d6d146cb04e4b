/*
 * Finds the first DataTable row whose named column equals a given string, logging each input and
 * the filter it builds.
 */
using System;
using System.Data;

namespace Support
{
    public class Data
    {
        /// <summary>
        /// Returns the named column of the first match as text, or null when nothing matches; a
        /// DBNull cell gives an empty string.
        /// </summary>
        public static string FindByColumn(DataTable pvDataTable, string FindColumnName, string pvValue, string ReturnColumnName)
        {
            XIN.Log.Output("pvDataTable.TableName=" + pvDataTable.TableName);
            XIN.Log.Output("FindColumnName=" + FindColumnName);
            XIN.Log.Output("pvValue=" + pvValue);
            XIN.Log.Output("ReturnColumnName=" + ReturnColumnName);

            DataRow[] dataRows;
            string returnValue;
            // Single quotes are doubled for the Select filter, so it's becomes Name='it''s'; a
            // null value searches for an empty string.
            string criteria=FindColumnName + "='" + (pvValue ?? "").Replace("'", "''") + "'";
            XIN.Log.Output("Crit=" + criteria);
            dataRows = pvDataTable.Select(criteria);
            if (dataRows == null || dataRows.Length == 0)
            {
                return null;
            }
            returnValue = dataRows[0][ReturnColumnName].ToString();
            XIN.Log.Output("returnValue=" + returnValue);
            return returnValue;
        }

        /// <summary>
        /// Same search, returning the whole first matching row or null.
        /// </summary>
        public static DataRow FindByColumn(DataTable pvDataTable, string FindColumnName, string pvValue)
        {
            XIN.Log.Output("pvDataTable.TableName=" + pvDataTable.TableName);
            XIN.Log.Output("FindColumnName=" + FindColumnName);
            XIN.Log.Output("pvValue=" + pvValue);

            DataRow[] dataRows;
            string criteria = FindColumnName + "='" + (pvValue ?? "").Replace("'", "''") + "'";
            XIN.Log.Output("Crit=" + criteria);
            dataRows = pvDataTable.Select(criteria);
            if (dataRows == null || dataRows.Length == 0)
            {
                return null;
            }

            return dataRows[0];

        }

    }
}
