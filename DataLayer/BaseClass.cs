using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace DataLayer
{
    /// <summary>
    /// Base of the data classes: opens and closes connections on the configured connection string.
    /// </summary>
    public class BaseClass
    {
        protected SqlConnection OpenConnection()
        {
            return OpenConnection("BackEnd");
        }

        /// <summary>
        /// Opens a connection on the named connection string (e.g. "Fulfillment").
        /// </summary>
        protected SqlConnection OpenConnection(string connectionStringName)
        {
            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString);
            conn.Open();
            return conn;
        }

        protected void CloseConnection(SqlConnection conn)
        {
            if (conn != null && conn.State != ConnectionState.Closed)
            {
                conn.Close();
            }
        }
    }
}
