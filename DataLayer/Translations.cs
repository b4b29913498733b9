/*
 * Maps rows of translation data to Translation objects. It also fetches, by object type, the blank
 * translations for a new object by running a stored procedure through BaseClass's connection
 * methods. DTHelper reads a single translated value out of a DataSet that already holds a
 * Translations table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Models;

namespace DataLayer
{
    public class Translations : BaseClass
    {
        public List<Translation> ProcessDataRows(IEnumerable<DataRow> rows)
        {
            List<Translation> translations = new List<Translation>();
            foreach (DataRow row in rows)
            {
                // All seven columns must exist, and ID columns must hold SQL int when they are not
                // NULL. Text columns go through ToString, so NULL becomes "" there, but
                // PropertyValue keeps null. Action is left at none.
                translations.Add(new Translation
                {
                    TranslationID = row["TranslationID"] == DBNull.Value ? (int?)null : (int)row["TranslationID"],
                    LanguageID = row["LanguageID"] == DBNull.Value ? (int?)null : (int)row["LanguageID"],
                    LanguageCode = row["LanguageCode"].ToString(),
                    ObjectID = row["ObjectID"] == DBNull.Value ? (int?)null : (int)row["ObjectID"],
                    ObjectType = row["ObjectType"].ToString(),
                    PropertyName = row["PropertyName"].ToString(),
                    PropertyValue = row["PropertyValue"] == DBNull.Value ? null : row["PropertyValue"].ToString()
                });
            }
            return translations;
        }

        /// <summary>
        /// One empty translation per language and property of the object type, for a new object.
        /// </summary>
        public List<Translation> GetDefaultTranslations(string objectType)
        {
            DataTable dt = new DataTable();
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetDefaultTranslations]";
                cmd.Parameters.Add(new SqlParameter("ObjectType", objectType));
                // Fill reads the first result set into a disconnected table, so the rows are
                // mapped only after the connection has been closed.
                new SqlDataAdapter(cmd).Fill(dt);
            }
            finally
            {
                CloseConnection(conn);
            }
            // Select() with no filter returns every row of the table.
            return ProcessDataRows(dt.Select());
        }
    }

    public static class DTHelper
    {
        /// <summary>
        /// The value of one property of an object in the given language, from the DataSet's
        /// Translations table; null when there is none.
        /// </summary>
        public static string DTTranslations(DataSet ds, int objectID, string languageCode, string propertyName)
        {
            // objectID is an int, so the filter is a plain number; for example, 12 gives "ObjectID
            // = 12". The table must have ObjectID, LanguageCode, PropertyName and PropertyValue
            // columns.
            foreach (DataRow row in ds.Tables["Translations"].Select(string.Format("ObjectID = {0}", objectID)))
            {
                // Both comparisons are case-sensitive and ordinal. If several rows match, the
                // first one wins.
                if (row["LanguageCode"].ToString() == languageCode && row["PropertyName"].ToString() == propertyName)
                {
                    return row["PropertyValue"] == DBNull.Value ? null : row["PropertyValue"].ToString();
                }
            }
            return null;
        }
    }
}
