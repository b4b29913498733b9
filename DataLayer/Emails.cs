/*
 * Reads and writes email records through SQL Server stored procedures, with one public method per
 * operation. Every method that talks to the database gets its connection from OpenConnection and
 * passes it to CloseConnection in a finally block. The list readers differ mainly in three ways:
 * which folder flag of GetEmails or GetEmailsFilter they set to 1, whether they filter by a user
 * ID or by a role code plus a child-customer option, and whether they read the unread-by-user
 * flag. Their rows are loaded into a DataSet whose first table is renamed Emails, and
 * ProcessDataSet turns them into Email objects; getEmail instead reads a single row with a data
 * reader through FetchReader. The write methods send email fields or ID lists (the latter as
 * table-valued parameters) and report success through output parameters, return-value parameters,
 * or simply by not throwing.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using Models;
using System.Data.SqlClient;
using System.Configuration;
using CommonDLL;

namespace DataLayer
{
    /// <summary>
    /// Declares no fields of its own. Each method builds its own command, adapter and DataSet, so
    /// calls on one instance do not depend on each other's order.
    /// </summary>
    public class Emails : BaseClass
    {

        public Emails()
        {
        }

        /// <summary>
        /// Returns one page of every email for a user within a customer by calling GetEmails with
        /// AllEmails = 1 and every other folder flag and thread ID sent as SQL NULL. Rows are
        /// mapped without reading isUnreadByUser, so each returned Email has that flag false
        /// whatever the database holds.
        /// </summary>
        public List<Email> getAllUserEmails(int userID, int customerId, int pageSize, int pageIndex)
        {
            List<Email> lstEmails = new List<Email>();
            DataSet ds = new DataSet();

            // The connection is taken before the try so the finally block always has one to close.
            // If OpenConnection itself throws, nothing is closed here and the exception reaches
            // the caller directly.
            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[GetEmails]";
                // Unused filters are sent as DBNull.Value, an explicit SQL NULL. A SqlParameter
                // whose Value is plain null is not sent at all, so DBNull is what makes these
                // parameters arrive as NULL.
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", DBNull.Value));
                // The folder flag for this method. In each single-folder reader exactly one of
                // AllEmails, SendEmails, Inbox, Drafts, Important and Trash is 1, and the rest are
                // NULL.
                sqlCommand.Parameters.Add(new SqlParameter("AllEmails", 1));
                sqlCommand.Parameters.Add(new SqlParameter("SendEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Inbox", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Drafts", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Important", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Trash", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("RelatedToEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("OriginalEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("UserID",  userID));
                sqlCommand.Parameters.Add(new SqlParameter("CustomerID", customerId));
                // PageSize and PageIndex go to the procedure unchanged, with no range check here.
                // Whether the index counts from 0 or from 1 is decided inside the procedure.
                sqlCommand.Parameters.Add(new SqlParameter("PageSize", pageSize));
                sqlCommand.Parameters.Add(new SqlParameter("PageIndex", pageIndex));


                var dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = sqlCommand;
                // Fill names the first result set Table; this mapping renames it Emails, the name
                // ProcessDataSet looks up. Without it ds.Tables["Emails"] would be null and the
                // foreach in ProcessDataSet would throw. Any further result sets would be named
                // Table1 and so on and are ignored.
                dataAdapter.TableMappings.Add("Table", "Emails");
                // Fill the DataSet.
                dataAdapter.Fill(ds);


                // Passing false means the isUnreadByUser column is never touched, so the
                // procedure's rows need not contain it for this call.
                lstEmails = ProcessDataSet(ds, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on success and on failure. The DataSet has already been filled completely
                // and mapped into lstEmails, so releasing the connection here loses nothing.
                CloseConnection(sqlConnection);
            }


            return lstEmails;
        }

        /// <summary>
        /// Returns the same page of all emails as getAllUserEmails, but through GetEmailsFilter.
        /// That procedure is scoped by a role code and a customer instead of a user ID, and
        /// includeChildCustomers is passed through as a bool for the procedure to use.
        /// </summary>
        public List<Email> getAllUserEmailsFilter(string roleCode,int customerId, int pageSize, int pageIndex, bool includeChildCustomers)
        {
            List<Email> lstEmails = new List<Email>();
            DataSet ds = new DataSet();

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[GetEmailsFilter]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("AllEmails", 1));
                sqlCommand.Parameters.Add(new SqlParameter("SendEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Inbox", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Drafts", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Important", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Trash", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("RelatedToEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("OriginalEmailID", DBNull.Value));
                // RoleCode takes the place of the UserID parameter of GetEmails. A null roleCode
                // leaves this parameter without a value rather than sending SQL NULL.
                sqlCommand.Parameters.Add(new SqlParameter("RoleCode", roleCode));
                sqlCommand.Parameters.Add(new SqlParameter("CustomerID", customerId));
                sqlCommand.Parameters.Add(new SqlParameter("PageSize", pageSize));
                sqlCommand.Parameters.Add(new SqlParameter("PageIndex", pageIndex));
                sqlCommand.Parameters.Add(new SqlParameter("IncludeChildCustomers", includeChildCustomers));

                var dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = sqlCommand;
                dataAdapter.TableMappings.Add("Table", "Emails");
                // Fill the DataSet.
                dataAdapter.Fill(ds);


                lstEmails = ProcessDataSet(ds, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }


            return lstEmails;
        }

        /// <summary>
        /// The sent-folder variant of getAllUserEmails. It sends the same parameters except that
        /// SendEmails is 1 and AllEmails is NULL, and it maps rows with the unread-by-user flag
        /// left false.
        /// </summary>
        public List<Email> getSentEmails(int userID, int customerId, int pageSize, int pageIndex)
        {
            List<Email> lstEmails = new List<Email>();
            DataSet ds = new DataSet();

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[GetEmails]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("AllEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("SendEmails", 1));
                sqlCommand.Parameters.Add(new SqlParameter("Inbox", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Drafts", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Important", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Trash", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("RelatedToEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("OriginalEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("UserID", userID));
                sqlCommand.Parameters.Add(new SqlParameter("CustomerID", customerId));
                sqlCommand.Parameters.Add(new SqlParameter("PageSize", pageSize));
                sqlCommand.Parameters.Add(new SqlParameter("PageIndex", pageIndex));


                var dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = sqlCommand;
                dataAdapter.TableMappings.Add("Table", "Emails");
                // Fill the DataSet.
                dataAdapter.Fill(ds);


                lstEmails = ProcessDataSet(ds, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }


            return lstEmails;
        }

        /// <summary>
        /// The role-scoped counterpart of getSentEmails. It calls GetEmailsFilter with SendEmails =
        /// 1 and sends RoleCode and IncludeChildCustomers in place of UserID.
        /// </summary>
        public List<Email> getSentEmailsFilter(string roleCode, int customerId, int pageSize, int pageIndex, bool includeChildCustomers)
        {
            List<Email> lstEmails = new List<Email>();
            DataSet ds = new DataSet();

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[GetEmailsFilter]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("AllEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("SendEmails", 1));
                sqlCommand.Parameters.Add(new SqlParameter("Inbox", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Drafts", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Important", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Trash", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("RelatedToEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("OriginalEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("RoleCode", roleCode));
                sqlCommand.Parameters.Add(new SqlParameter("CustomerID", customerId));
                sqlCommand.Parameters.Add(new SqlParameter("PageSize", pageSize));
                sqlCommand.Parameters.Add(new SqlParameter("PageIndex", pageIndex));
                sqlCommand.Parameters.Add(new SqlParameter("IncludeChildCustomers", includeChildCustomers));

                var dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = sqlCommand;
                dataAdapter.TableMappings.Add("Table", "Emails");
                // Fill the DataSet.
                dataAdapter.Fill(ds);


                lstEmails = ProcessDataSet(ds, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }


            return lstEmails;
        }

        /// <summary>
        /// Returns an inbox page for a user. Unlike the all, sent, drafts and trash readers, it
        /// passes true to ProcessDataSet, so the isUnreadByUser column is read for every row.
        /// </summary>
        public List<Email> getInboxEmails(int userID, int customerId, int pageSize, int pageIndex)
        {
            List<Email> lstEmails = new List<Email>();
            DataSet ds = new DataSet();

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[GetEmails]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("AllEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("SendEmails",DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Inbox", 1));
                sqlCommand.Parameters.Add(new SqlParameter("Drafts", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Important", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Trash", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("RelatedToEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("OriginalEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("UserID", userID));
                sqlCommand.Parameters.Add(new SqlParameter("CustomerID", customerId));
                sqlCommand.Parameters.Add(new SqlParameter("PageSize", pageSize));
                sqlCommand.Parameters.Add(new SqlParameter("PageIndex", pageIndex));


                var dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = sqlCommand;
                dataAdapter.TableMappings.Add("Table", "Emails");
                // Fill the DataSet.
                dataAdapter.Fill(ds);


                // With true, ProcessDataSet unboxes isUnreadByUser straight to bool?. GetEmails
                // must therefore return that column for inbox calls, and a DBNull in it makes the
                // cast throw InvalidCastException.
                lstEmails = ProcessDataSet(ds,true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }


            return lstEmails;
        }

        /// <summary>
        /// The role-scoped inbox page through GetEmailsFilter. Like getInboxEmails it reads
        /// isUnreadByUser, so that procedure must supply the column as well.
        /// </summary>
        public List<Email> getInboxEmailsFilter(string roleCode, int customerId, int pageSize, int pageIndex, bool includeChildCustomers)
        {
            List<Email> lstEmails = new List<Email>();
            DataSet ds = new DataSet();

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[GetEmailsFilter]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("AllEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("SendEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Inbox", 1));
                sqlCommand.Parameters.Add(new SqlParameter("Drafts", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Important", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Trash", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("RelatedToEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("OriginalEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("RoleCode", roleCode));
                sqlCommand.Parameters.Add(new SqlParameter("CustomerID", customerId));
                sqlCommand.Parameters.Add(new SqlParameter("PageSize", pageSize));
                sqlCommand.Parameters.Add(new SqlParameter("PageIndex", pageIndex));
                sqlCommand.Parameters.Add(new SqlParameter("IncludeChildCustomers", includeChildCustomers));


                var dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = sqlCommand;
                dataAdapter.TableMappings.Add("Table", "Emails");
                // Fill the DataSet.
                dataAdapter.Fill(ds);


                lstEmails = ProcessDataSet(ds, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }


            return lstEmails;
        }

        /// <summary>
        /// A role-scoped reader for the drafts, important or trash folder, chosen at run time by
        /// emailType. The match ignores case because emailType is lowercased before each
        /// comparison.
        /// </summary>
        public List<Email> getGenericEmailsFilter(string roleCode, int customerId, int pageSize, int pageIndex, bool includeChildCustomers, string emailType)
        {
            List<Email> lstEmails = new List<Email>();
            DataSet ds = new DataSet();

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[GetEmailsFilter]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("AllEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("SendEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Inbox", DBNull.Value));
                // Each flag is 1 only when emailType matches its folder and 0 otherwise, not NULL
                // as in the fixed-folder readers. For example, "Trash" lowers to "trash" and sends
                // Drafts 0, Important 0, Trash 1; "Inbox" matches none of them and sends all three
                // as 0, with Inbox and AllEmails still NULL. A null emailType throws
                // NullReferenceException at the first ToLower, before the command runs.
                sqlCommand.Parameters.Add(new SqlParameter("Drafts", emailType.ToLower() == "drafts" ? 1 : 0));
                sqlCommand.Parameters.Add(new SqlParameter("Important", emailType.ToLower() == "important" ? 1 : 0));
                sqlCommand.Parameters.Add(new SqlParameter("Trash", emailType.ToLower() == "trash" ? 1 : 0));
                sqlCommand.Parameters.Add(new SqlParameter("RelatedToEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("OriginalEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("RoleCode", roleCode));
                sqlCommand.Parameters.Add(new SqlParameter("CustomerID", customerId));
                sqlCommand.Parameters.Add(new SqlParameter("PageSize", pageSize));
                sqlCommand.Parameters.Add(new SqlParameter("PageIndex", pageIndex));
                sqlCommand.Parameters.Add(new SqlParameter("IncludeChildCustomers", includeChildCustomers));

                var dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = sqlCommand;
                dataAdapter.TableMappings.Add("Table", "Emails");
                // Fill the DataSet.
                dataAdapter.Fill(ds);


                // Passing true means isUnreadByUser is read for every folder type here, so
                // GetEmailsFilter must return that column for drafts and trash requests too.
                lstEmails = ProcessDataSet(ds, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }


            return lstEmails;
        }

        /// <summary>
        /// Returns a drafts page for a user via GetEmails with Drafts = 1. isUnreadByUser is not
        /// read, so every returned Email has it false.
        /// </summary>
        public List<Email> getDraftsEmails(int userID, int customerId, int pageSize, int pageIndex)
        {
            List<Email> lstEmails = new List<Email>();
            DataSet ds = new DataSet();

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[GetEmails]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("AllEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("SendEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Inbox", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Drafts", 1));
                sqlCommand.Parameters.Add(new SqlParameter("Important", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Trash", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("RelatedToEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("OriginalEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("UserID", userID));
                sqlCommand.Parameters.Add(new SqlParameter("CustomerID", customerId));
                sqlCommand.Parameters.Add(new SqlParameter("PageSize", pageSize));
                sqlCommand.Parameters.Add(new SqlParameter("PageIndex", pageIndex));


                var dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = sqlCommand;
                dataAdapter.TableMappings.Add("Table", "Emails");
                // Fill the DataSet.
                dataAdapter.Fill(ds);


                lstEmails = ProcessDataSet(ds, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }


            return lstEmails;
        }

        /// <summary>
        /// Returns a page of emails tied to one email. The same emailID is sent as both
        /// RelatedToEmailID and OriginalEmailID, and UserID is sent as NULL, so this method does
        /// not limit the result to a user. Whether a row must match one of the two IDs or both is
        /// decided by GetEmails.
        /// </summary>
        public List<Email> getRelatedEmails(int emailID, int customerId, int pageSize, int pageIndex)
        {
            List<Email> lstEmails = new List<Email>();
            DataSet ds = new DataSet();

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[GetEmails]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("AllEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("SendEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Inbox", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Drafts", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Important", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Trash", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("RelatedToEmailID", emailID));
                sqlCommand.Parameters.Add(new SqlParameter("OriginalEmailID", emailID));
                sqlCommand.Parameters.Add(new SqlParameter("UserID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("CustomerID", customerId));
                sqlCommand.Parameters.Add(new SqlParameter("PageSize", pageSize));
                sqlCommand.Parameters.Add(new SqlParameter("PageIndex", pageIndex));


                var dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = sqlCommand;
                dataAdapter.TableMappings.Add("Table", "Emails");
                // Fill the DataSet.
                dataAdapter.Fill(ds);


                lstEmails = ProcessDataSet(ds, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }


            return lstEmails;
        }

        /// <summary>
        /// Returns a page of a thread keyed only by OriginalEmailID. It sends fewer parameters than
        /// the other GetEmails calls, with no CustomerID and no RelatedToEmailID, so those follow
        /// whatever the procedure does when a parameter is omitted. It takes no customer argument
        /// at all.
        /// </summary>
        public List<Email> getConversationEmails(int emailID, int pageSize, int pageIndex)
        {
            List<Email> lstEmails = new List<Email>();
            DataSet ds = new DataSet();

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[GetEmails]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("AllEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("SendEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Inbox", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Drafts", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Important", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Trash", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("OriginalEmailID", emailID));
                sqlCommand.Parameters.Add(new SqlParameter("UserID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("PageSize", pageSize));
                sqlCommand.Parameters.Add(new SqlParameter("PageIndex", pageIndex));


                var dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = sqlCommand;
                dataAdapter.TableMappings.Add("Table", "Emails");
                // Fill the DataSet.
                dataAdapter.Fill(ds);


                lstEmails = ProcessDataSet(ds, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }


            return lstEmails;
        }

        /// <summary>
        /// Returns an important-folder page for a user. It is one of four methods that pass true to
        /// ProcessDataSet, together with the two inbox readers and getGenericEmailsFilter, so the
        /// unread-by-user state is carried into each Email.
        /// </summary>
        public List<Email> getImportantEmails(int userID, int customerId, int pageSize, int pageIndex)
        {
            List<Email> lstEmails = new List<Email>();
            DataSet ds = new DataSet();

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[GetEmails]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("AllEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("SendEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Inbox", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Drafts", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Important", 1));
                sqlCommand.Parameters.Add(new SqlParameter("Trash", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("RelatedToEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("OriginalEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("UserID", userID));
                sqlCommand.Parameters.Add(new SqlParameter("CustomerID", customerId));
                sqlCommand.Parameters.Add(new SqlParameter("PageSize", pageSize));
                sqlCommand.Parameters.Add(new SqlParameter("PageIndex", pageIndex));


                var dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = sqlCommand;
                dataAdapter.TableMappings.Add("Table", "Emails");
                // Fill the DataSet.
                dataAdapter.Fill(ds);


                lstEmails = ProcessDataSet(ds,true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }


            return lstEmails;
        }

        /// <summary>
        /// Returns a trash-folder page for a user via GetEmails with Trash = 1, mapped without the
        /// unread-by-user flag.
        /// </summary>
        public List<Email> getTrashEmails(int userID, int customerId, int pageSize, int pageIndex)
        {
            List<Email> lstEmails = new List<Email>();
            DataSet ds = new DataSet();

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[GetEmails]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("AllEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("SendEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Inbox", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Drafts", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Important", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Trash", 1));
                sqlCommand.Parameters.Add(new SqlParameter("RelatedToEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("OriginalEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("UserID", userID));
                sqlCommand.Parameters.Add(new SqlParameter("CustomerID", customerId));
                sqlCommand.Parameters.Add(new SqlParameter("PageSize", pageSize));
                sqlCommand.Parameters.Add(new SqlParameter("PageIndex", pageIndex));


                var dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = sqlCommand;
                dataAdapter.TableMappings.Add("Table", "Emails");
                // Fill the DataSet.
                dataAdapter.Fill(ds);


                lstEmails = ProcessDataSet(ds, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }


            return lstEmails;
        }

        /// <summary>
        /// Loads one email by ID with a data reader instead of a DataSet. Only the first row is
        /// read. If the procedure returns no row, the method returns the empty Email created at the
        /// start rather than null, so absence shows up as unset fields such as EmailID.
        /// </summary>
        public Email getEmail(int emailID, bool setAsReadByUser)
        {
            Email email = new Email();
            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[GetEmails]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", emailID));
                sqlCommand.Parameters.Add(new SqlParameter("AllEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("SendEmails", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Inbox", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Drafts", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Important", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("Trash", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("RelatedToEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("OriginalEmailID", DBNull.Value));
                sqlCommand.Parameters.Add(new SqlParameter("UserID", DBNull.Value));
                // The bool is sent as 1 or 0. This is the only GetEmails call that sends
                // SetAsReadByUser, and it sends no CustomerID, PageSize or PageIndex.
                sqlCommand.Parameters.Add(new SqlParameter("SetAsReadByUser", setAsReadByUser ? 1 : 0));

                // The reader can only be used while the connection is open, so the row is mapped
                // by FetchReader inside the try, before the finally block releases the connection.
                SqlDataReader reader = sqlCommand.ExecuteReader();

                if (reader.Read())
                {
                    email = FetchReader(reader);

                }
                // On the normal path the reader is closed here, before CloseConnection runs in the
                // finally block.
                reader.Close();

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }

            return email;
        }

        /// <summary>
        /// Maps the current reader row to an Email, with null rules that differ from
        /// ProcessDataSet. SenderID, ReceiverID and EmailTypeID are cast directly, so a DBNull in
        /// any of them throws InvalidCastException. The name, email and image-name columns go
        /// through ToString, so a DBNull becomes an empty string rather than null. CustomerName,
        /// the unread flags and the count columns are not read and stay as the Email constructor
        /// leaves them.
        /// </summary>
        public Email FetchReader(SqlDataReader reader)
        {
            // Each image URL is the FilesURL40 app setting, then /UserImages/, then the file name.
            // For example, a setting value X and an image name a.png give X/UserImages/a.png. A
            // DBNull image name gives a null URL, while the matching image-name property becomes
            // an empty string. If the setting is missing, the concatenation treats it as empty and
            // the URL starts with /UserImages/.
            Email email = new Email()
            {
                EmailID = reader["EmailID"] == DBNull.Value ? null : (int?)reader["EmailID"],
                SenderID = (int)reader["SenderID"],
                ReceiverID = (int)reader["ReceiverID"],
                CustomerID = reader["CustomerID"] == DBNull.Value ? null : (int?)reader["CustomerID"],
                EmailTypeID = (int)reader["EmailTypeID"],
                Subject = reader["Subject"] != DBNull.Value ? (string)reader["Subject"] : null,
                Body = reader["Body"] != DBNull.Value ? (string)reader["Body"] : null,
                SendingTime = reader["SendingTime"] == DBNull.Value ? null : (DateTime?)reader["SendingTime"],
                SenderType = reader["SenderType"] != DBNull.Value ? (string)reader["SenderType"] : null,
                ReceiverType = reader["ReceiverType"] != DBNull.Value ? (string)reader["ReceiverType"] : null,
                RelatedToEmailID = reader["RelatedToEmailID"] == DBNull.Value ? null : (int?)reader["RelatedToEmailID"],
                OriginalEmailID = reader["OriginalEmailID"] == DBNull.Value ? null : (int?)reader["OriginalEmailID"],
                Status = reader["Status"] != DBNull.Value ? (string)reader["Status"] : null,
                SenderName = reader["SenderName"].ToString(),
                SenderEmail = reader["SenderEmail"].ToString(),
                SenderImageName = reader["SenderImageName"].ToString(),
                SenderImageURL = reader["SenderImageName"] != DBNull.Value ? ConfigurationManager.AppSettings["FilesURL40"] + "/UserImages/" + (string)reader["SenderImageName"] : null,
                ReceiverName = reader["ReceiverName"].ToString(),
                ReceiverEmail = reader["ReceiverEmail"].ToString(),
                ReceiverImageName = reader["ReceiverImageName"].ToString(),
                ReceiverImageURL = reader["ReceiverImageName"] != DBNull.Value ? ConfigurationManager.AppSettings["FilesURL40"] + "/UserImages/" + (string)reader["ReceiverImageName"] : null
            };


            return email;
        }

        /// <summary>
        /// Turns every row of the Emails table into an Email, in row order, so the list keeps the
        /// procedure's ordering. Each column is looked up by name, so a result set missing any of
        /// them makes the DataRow indexer throw ArgumentException. DBNull becomes null for the
        /// nullable IDs, strings and counts, but isUnreadLink and isUnreadWebshop fall back to
        /// false instead. An empty table yields an empty list.
        /// </summary>
        public List<Email> ProcessDataSet(DataSet ds, bool setUnreadByUserFlag)
        {
            List<Email> lstEmails = new List<Email>();

            // Throws NullReferenceException if no table named Emails exists, which is why every
            // list reader maps Table to Emails before calling Fill.
            foreach (DataRow dr in ds.Tables["Emails"].Rows)
            {
                // Image URLs are built as in FetchReader, and only when the image name is not
                // DBNull. Unlike FetchReader, names and email addresses stay null for DBNull
                // instead of becoming empty strings. isUnreadByUser is read only when
                // setUnreadByUserFlag is true; otherwise it is set to false without touching the
                // column.
                Email email = new Email()
                {
                    EmailID = dr["EmailID"] == DBNull.Value ? null : (int?)dr["EmailID"],
                    SenderID = dr["SenderID"] == DBNull.Value ? null : (int?)dr["SenderID"],
                    ReceiverID = dr["ReceiverID"] == DBNull.Value ? null : (int?)dr["ReceiverID"],
                    CustomerID = dr["CustomerID"] == DBNull.Value ? null : (int?)dr["CustomerID"],
                    CustomerName = dr["CustomerName"] != DBNull.Value ? (string)dr["CustomerName"] : null,
                    EmailTypeID = dr["EmailTypeID"] == DBNull.Value ? null : (int?)dr["EmailTypeID"],
                    Subject = dr["Subject"] != DBNull.Value ? (string)dr["Subject"] : null,
                    Body = dr["Body"] != DBNull.Value ? (string)dr["Body"] : null,
                    SendingTime = dr["SendingTime"] == DBNull.Value ? null : (DateTime?)dr["SendingTime"],
                    SenderType = dr["SenderType"] != DBNull.Value ? (string)dr["SenderType"] : null,
                    ReceiverType = dr["ReceiverType"] != DBNull.Value ? (string)dr["ReceiverType"] : null,
                    RelatedToEmailID = dr["RelatedToEmailID"] == DBNull.Value ? null : (int?)dr["RelatedToEmailID"],
                    OriginalEmailID = dr["OriginalEmailID"] == DBNull.Value ? null : (int?)dr["OriginalEmailID"],
                    Status = dr["Status"] != DBNull.Value ? (string)dr["Status"] : null,
                    SenderName = dr["SenderName"] != DBNull.Value ? dr["SenderName"].ToString() : null,
                    SenderEmail = dr["SenderEmail"] != DBNull.Value ? dr["SenderEmail"].ToString() : null,
                    SenderImageName = dr["SenderImageName"] != DBNull.Value ? dr["SenderImageName"].ToString() : null,
                    SenderImageURL = dr["SenderImageName"] != DBNull.Value ? ConfigurationManager.AppSettings["FilesURL40"] + "/UserImages/" + (string)dr["SenderImageName"] : null,
                    ReceiverName = dr["ReceiverName"] != DBNull.Value ? dr["ReceiverName"].ToString() : null,
                    ReceiverEmail = dr["ReceiverEmail"] != DBNull.Value ? dr["ReceiverEmail"].ToString() : null,
                    ReceiverImageName = dr["ReceiverImageName"] != DBNull.Value ? dr["ReceiverImageName"].ToString() : null,
                    ReceiverImageURL = dr["ReceiverImageName"] != DBNull.Value ? ConfigurationManager.AppSettings["FilesURL40"] + "/UserImages/" + (string)dr["ReceiverImageName"] : null,
                    isUnreadLink = dr["isUnreadLink"] != DBNull.Value ? (bool?)dr["isUnreadLink"] : false,
                    isUnreadWebshop = dr["isUnreadWebshop"] != DBNull.Value ? (bool?)dr["isUnreadWebshop"] : false,
                    isUnreadByUser = setUnreadByUserFlag ? (bool?)dr["isUnreadByUser"] : false,
                    TotalItemsCount = dr["TotalItemsCount"] != DBNull.Value ? (int?)dr["TotalItemsCount"] : null,
                    NumberOfUnreadEmails = dr["NumberOfUnreadEmails"] != DBNull.Value ? (int?)dr["NumberOfUnreadEmails"] : null,
                    NoOfUnreadByWebshop = dr["NoOfUnreadByWebshop"] != DBNull.Value ? (int?)dr["NoOfUnreadByWebshop"] : null,
                    TotalReplies = dr["TotalReplies"] != DBNull.Value ? (int?)dr["TotalReplies"] : null,
                    UnReadCount = dr["UnReadCount"] != DBNull.Value ? (int?)dr["UnReadCount"] : null,
                    AdminUnReadCount = dr["AdminUnReadCount"] != DBNull.Value ? (int?)dr["AdminUnReadCount"] : null
                };

                lstEmails.Add(email);
            }
            return lstEmails;
        }

        /// <summary>
        /// Inserts an email through CreateEmail and returns the new ID from the EmailID output
        /// parameter, or null when the procedure leaves that output NULL. A null email returns null
        /// at once, without opening a connection.
        /// </summary>
        public int? createEmail(Email email)
        {
            if (email == null)
                return null;
            int? newEmailID = null;

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[CreateEmail]";
                sqlCommand.Parameters.Add(new SqlParameter("ReceiverEmail", email.ReceiverEmail));
                sqlCommand.Parameters.Add(new SqlParameter("SenderName",email.SenderName));
                sqlCommand.Parameters.Add(new SqlParameter("CCEmail", email.CCEmail));
                sqlCommand.Parameters.Add(new SqlParameter("IsSuccess", email.IsSuccess));
                sqlCommand.Parameters.Add(new SqlParameter("SenderID", email.SenderID));
                sqlCommand.Parameters.Add(new SqlParameter("ReceiverID", email.ReceiverID));
                sqlCommand.Parameters.Add(new SqlParameter("CustomerID", email.CustomerID));
                sqlCommand.Parameters.Add(new SqlParameter("EmailType", email.EmailType));
                sqlCommand.Parameters.Add(new SqlParameter("Subject", email.Subject));
                // Body, RelatedToEmailID and OriginalEmailID are turned into DBNull.Value when
                // null, so SQL NULL is sent for them. The properties passed directly, such as
                // Subject or CCEmail, are sent only when they hold a value.
                if (email.Body == null)
                    sqlCommand.Parameters.Add(new SqlParameter("Body", DBNull.Value));
                else
                    sqlCommand.Parameters.Add(new SqlParameter("Body", email.Body));
                sqlCommand.Parameters.Add(new SqlParameter("SenderType", email.SenderType));
                sqlCommand.Parameters.Add(new SqlParameter("ReceiverType", email.ReceiverType));
                // The sending time is always the current local time of the machine running this
                // code. Any SendingTime already set on the Email is not used.
                sqlCommand.Parameters.Add(new SqlParameter("SendingTime", DateTime.Now));
                if (email.RelatedToEmailID == null)
                    sqlCommand.Parameters.Add(new SqlParameter("RelatedToEmailID", DBNull.Value));
                else
                    sqlCommand.Parameters.Add(new SqlParameter("RelatedToEmailID", email.RelatedToEmailID));
                if (email.OriginalEmailID == null)
                    sqlCommand.Parameters.Add(new SqlParameter("OriginalEmailID", DBNull.Value));
                else
                    sqlCommand.Parameters.Add(new SqlParameter("OriginalEmailID", email.OriginalEmailID));
                // A null isDraft creates a BigInt parameter with no value, so no isDraft value is
                // supplied and the procedure's handling of a missing value applies. Otherwise the
                // property's value is sent as it is.
                if (email.isDraft == null)
                    sqlCommand.Parameters.Add(new SqlParameter("isDraft",SqlDbType.BigInt));
                else
                    sqlCommand.Parameters.Add(new SqlParameter("isDraft", email.isDraft));



                // Declared as Int with Output direction. ExecuteNonQuery fills its Value, so it
                // can only be read after that call returns.
                SqlParameter paramEmailID = sqlCommand.Parameters.Add(new SqlParameter("EmailID", SqlDbType.Int));
                paramEmailID.Direction = ParameterDirection.Output;

                sqlCommand.ExecuteNonQuery();

                // For example, if the procedure sets EmailID to 42, the method returns 42; if it
                // leaves the output unset, Value is DBNull and the method returns null.
                newEmailID = paramEmailID.Value == DBNull.Value ? null : (int?)paramEmailID.Value;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }

            return newEmailID;

        }

        /// <summary>
        /// Writes status, receiver, flags, body and subject for one email through UpdateEmail. No
        /// result is read from the procedure, so true only means the call completed without an
        /// exception.
        /// </summary>
        public bool updateEmail(Email email)
        {
            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[UpdateEmail]";
                // A null email throws NullReferenceException here, after the connection has been
                // opened; the finally block still closes it.
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", email.EmailID));
                sqlCommand.Parameters.Add(new SqlParameter("Status", email.Status));
                sqlCommand.Parameters.Add(new SqlParameter("ReceiverID", email.ReceiverID));
                // The four nullable flags follow the same pattern as isDraft in createEmail: null
                // gives a BigInt parameter with no value, and a set value is sent as it is.
                if (email.isImportant == null)
                    sqlCommand.Parameters.Add(new SqlParameter("isImportant", SqlDbType.BigInt));
                else
                    sqlCommand.Parameters.Add(new SqlParameter("isImportant", email.isImportant));
                if (email.isTrash == null)
                    sqlCommand.Parameters.Add(new SqlParameter("isTrash", SqlDbType.BigInt));
                else
                    sqlCommand.Parameters.Add(new SqlParameter("isTrash", email.isTrash));
                if (email.isDeleted == null)
                    sqlCommand.Parameters.Add(new SqlParameter("isDeleted", SqlDbType.BigInt));
                else
                    sqlCommand.Parameters.Add(new SqlParameter("isDeleted", email.isDeleted));
                if (email.isDraft == null)
                    sqlCommand.Parameters.Add(new SqlParameter("isDraft", SqlDbType.BigInt));
                else
                    sqlCommand.Parameters.Add(new SqlParameter("isDraft", email.isDraft));
                sqlCommand.Parameters.Add(new SqlParameter("UserID", email.UserID));
                sqlCommand.Parameters.Add(new SqlParameter("Body", email.Body));
                sqlCommand.Parameters.Add(new SqlParameter("subject", email.Subject));

                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }

            return true;
        }

        /// <summary>
        /// Deletes an email by ID via DeleteEmail and reports success from the procedure's RETURN
        /// value. The result is true only when that value is exactly 1, so 0, 2 or a negative value
        /// all give false.
        /// </summary>
        public bool deleteEmail(int emailID)
        {
            int retVal = 0;

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[DeleteEmail]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", emailID));

                // A ReturnValue parameter receives the integer from the procedure's RETURN
                // statement, and its name is only a local label. SQL Server always produces a
                // return value, 0 when the procedure sets none, so the int cast after the call has
                // a value to unbox.
                SqlParameter retValP = sqlCommand.Parameters.Add("@ReturnVal", SqlDbType.Int);
                retValP.Direction = ParameterDirection.ReturnValue;

                sqlCommand.ExecuteNonQuery();
                retVal = (int)retValP.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }

            return retVal == 1;
        }

        /// <summary>
        /// Calls LockEmail with the email and user IDs and returns true whenever the call does not
        /// throw. Any outcome the procedure reports is not read.
        /// </summary>
        public bool lockEmail(int emailID, int userID)
        {

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[LockEmail]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", emailID));
                sqlCommand.Parameters.Add(new SqlParameter("UserID", userID));

                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }

            return true;
        }

        /// <summary>
        /// Runs the same LockEmail procedure as lockEmail but supplies only EmailID, leaving UserID
        /// to the procedure's handling of an omitted parameter. Like lockEmail, it returns true
        /// whenever no exception is raised.
        /// </summary>
        public bool unlockEmail(int emailID)
        {

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[LockEmail]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", emailID));

                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }

            return true;
        }

        /// <summary>
        /// Counts emails for a user of a given type and status through the Num output parameter of
        /// GetEmailsNo. It returns null when the procedure leaves Num NULL, so callers can tell a
        /// missing answer from a count of 0.
        /// </summary>
        public int? getEmailsNo(int userID, string userType, string status)
        {
            int? emailCount = null;

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[GetEmailsNo]";
                sqlCommand.Parameters.Add(new SqlParameter("Status", status));
                sqlCommand.Parameters.Add(new SqlParameter("UserID", userID));
                sqlCommand.Parameters.Add(new SqlParameter("UserType", userType));
                SqlParameter numParam = sqlCommand.Parameters.Add(new SqlParameter("Num", SqlDbType.Int));
                numParam.Direction = ParameterDirection.Output;
                sqlCommand.ExecuteNonQuery();
                // Convert.IsDBNull catches the NULL case. Any other value comes back as a boxed
                // int because the parameter is declared SqlDbType.Int, so the int? cast succeeds.
                emailCount = Convert.IsDBNull(numParam.Value) ? null : (int?)numParam.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }

            return emailCount;
        }

        /// <summary>
        /// Fetches four unread counters in one call through output parameters of
        /// GetNumberOfUnreadMessages. customerID and includeChildCustomers are added only when not
        /// null; a null leaves the parameter out, and the procedure's handling of an omitted
        /// parameter applies. The returned object is always a new instance, and each counter in it
        /// is null when its output is NULL.
        /// </summary>
        public UnreadMessages getNumberOfUnreadMessages(int? customerID, bool? includeChildCustomers)
        {
            UnreadMessages unreadMessages = new UnreadMessages();

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[GetNumberOfUnreadMessages]";
                if (customerID != null)
                    sqlCommand.Parameters.Add(new SqlParameter("CustomerID", customerID));
                SqlParameter unreadMessagesParam = sqlCommand.Parameters.Add(new SqlParameter("UnreadMessages", SqlDbType.Int));
                unreadMessagesParam.Direction = ParameterDirection.Output;
                SqlParameter unreadInquiriesParam = sqlCommand.Parameters.Add(new SqlParameter("UnreadInquiries", SqlDbType.Int));
                unreadInquiriesParam.Direction = ParameterDirection.Output;
                SqlParameter unreadClaimsParam = sqlCommand.Parameters.Add(new SqlParameter("UnreadClaims", SqlDbType.Int));
                unreadClaimsParam.Direction = ParameterDirection.Output;
                SqlParameter unreadByWebshopParam = sqlCommand.Parameters.Add(new SqlParameter("UnreadByWebshop", SqlDbType.Int));
                unreadByWebshopParam.Direction = ParameterDirection.Output;
                if (includeChildCustomers != null)
                    sqlCommand.Parameters.Add(new SqlParameter("includeChildCustomers", includeChildCustomers));



                // All four outputs are read after ExecuteNonQuery, because output values are only
                // set once the call has finished.
                sqlCommand.ExecuteNonQuery();
                unreadMessages.NumberOfUnreadMessages = Convert.IsDBNull(unreadMessagesParam.Value) ? null : (int?)unreadMessagesParam.Value;
                // The output parameters are declared in the order messages, inquiries, claims,
                // webshop. Claims maps from unreadClaimsParam and inquiries from unreadInquiriesParam, so keep the
                // variable-to-property pairing when reordering.
                unreadMessages.NumberOfUnreadClaims = Convert.IsDBNull(unreadClaimsParam.Value) ? null : (int?)unreadClaimsParam.Value;
                unreadMessages.NumberOfUnreadInquiries = Convert.IsDBNull(unreadInquiriesParam.Value) ? null : (int?)unreadInquiriesParam.Value;
                unreadMessages.NumberOfUnreadByWebshop = Convert.IsDBNull(unreadByWebshopParam.Value) ? null : (int?)unreadByWebshopParam.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }

            return unreadMessages;
        }

        /// <summary>
        /// Sets the read state of one email through SetEmailAsRead. customerID and isUnread are
        /// sent only when given, and the method returns true only when the RETURN value is exactly
        /// 1. For example, isUnread null and customerID 5 sends EmailID and CustomerID only, and a
        /// RETURN of 0 yields false.
        /// </summary>
        public bool updateEmailSetAsRead(int emailID, int? customerID,bool? isUnread)
        {
            int retVal = 0;

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[SetEmailAsRead]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", emailID));
                if (customerID != null)
                    sqlCommand.Parameters.Add(new SqlParameter("CustomerID", customerID));
                if (isUnread != null)
                    sqlCommand.Parameters.Add(new SqlParameter("isUnread", isUnread));

                SqlParameter retValP = sqlCommand.Parameters.Add("@ReturnVal", SqlDbType.Int);
                retValP.Direction = ParameterDirection.ReturnValue;

                sqlCommand.ExecuteNonQuery();
                retVal = (int)retValP.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }

            return retVal == 1;
        }

        /// <summary>
        /// The user-side counterpart of updateEmailSetAsRead, calling SetEmailAsReadByUser with no
        /// customer parameter. The same optional isUnread rule and the exactly-1 success test
        /// apply.
        /// </summary>
        public bool updateEmailSetAsReadByUser(int emailID,bool? isUnread)
        {
            int retVal = 0;

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[SetEmailAsReadByUser]";
                sqlCommand.Parameters.Add(new SqlParameter("EmailID", emailID));
                if (isUnread != null)
                    sqlCommand.Parameters.Add(new SqlParameter("isUnread", isUnread));

                SqlParameter retValP = sqlCommand.Parameters.Add("@ReturnVal", SqlDbType.Int);
                retValP.Direction = ParameterDirection.ReturnValue;

                sqlCommand.ExecuteNonQuery();
                retVal = (int)retValP.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }

            return retVal == 1;
        }

        /// <summary>
        /// Applies one action to a set of emails in a single EmailBulkActions call, passing the IDs
        /// as a table-valued parameter. Unlike deleteEmail and MoveEmail, it treats any positive
        /// RETURN value as success, so a procedure returning a count such as 3 yields true, while 0
        /// or a negative value yields false.
        /// </summary>
        public bool bulkActions(EmailBulk eb, int? user_Id)
        {
            int retVal = 0;

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[EmailBulkActions]";
                // ActionType is upper-cased, so "delete" reaches the procedure as "DELETE"; a null
                // ActionType throws NullReferenceException before the command runs.
                // Convert.ToInt32 turns Value into an int, for example a bool true into 1 and a
                // null reference into 0.
                sqlCommand.Parameters.Add(new SqlParameter("ActionType", eb.ActionType.ToUpper()));
                sqlCommand.Parameters.Add(new SqlParameter("Value", Convert.ToInt32(eb.Value)));
                // user_Id is passed as it is, so a null user ID leaves the parameter without a
                // value rather than sending SQL NULL.
                sqlCommand.Parameters.Add(new SqlParameter("UserID", user_Id));

                // When EmailIDs is null, the EmailIDs parameter is left out altogether. An empty
                // list still sends a table with no rows.
                if (eb.EmailIDs != null)
                {
                    DataTable dt = new DataTable("Emails");
                    // Columns.Add with only a name creates a string column, so each ID is stored
                    // in the table as text. The one-column shape must match the table type the
                    // procedure declares for EmailIDs.
                    dt.Columns.Add("EmailID");
                    foreach (var emailID in eb.EmailIDs)
                    {
                        dt.Rows.Add(emailID);
                    }
                    var emailIDsParam = sqlCommand.Parameters.AddWithValue("EmailIDs", dt);
                    // Setting Structured states explicitly that the DataTable is sent as a
                    // table-valued parameter.
                    emailIDsParam.SqlDbType = System.Data.SqlDbType.Structured;
                }

                SqlParameter retValP = sqlCommand.Parameters.Add("@ReturnVal", SqlDbType.Int);
                retValP.Direction = ParameterDirection.ReturnValue;

                sqlCommand.ExecuteNonQuery();
                retVal = (int)retValP.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }

            return retVal > 0;
        }

        /// <summary>
        /// Moves the listed emails from one folder name to another through MoveEmail, with both
        /// names upper-cased; for example, "inbox" to "trash" is sent as INBOX and TRASH. The ID
        /// list is built as in bulkActions and is omitted when null. Success requires a RETURN
        /// value of exactly 1, unlike the greater-than-zero test in bulkActions.
        /// </summary>
        public bool MoveEmail(MoveEmail em)
        {
            int retVal = 0;

            SqlConnection sqlConnection = OpenConnection();
            try
            {
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[MoveEmail]";
                // A null From or To throws NullReferenceException at ToUpper, after the connection
                // has been opened; the finally block still closes it.
                sqlCommand.Parameters.Add(new SqlParameter("From", em.From.ToUpper()));
                sqlCommand.Parameters.Add(new SqlParameter("To", em.To.ToUpper()));
                sqlCommand.Parameters.Add(new SqlParameter("UserID", em.UserID));

                if (em.EmailIDs != null)
                {
                    DataTable dt = new DataTable("Emails");
                    dt.Columns.Add("EmailID");
                    foreach (var emailID in em.EmailIDs)
                    {
                        dt.Rows.Add(emailID);
                    }
                    var emailIDsParam = sqlCommand.Parameters.AddWithValue("EmailIDs", dt);
                    emailIDsParam.SqlDbType = System.Data.SqlDbType.Structured;
                }

                SqlParameter retValP = sqlCommand.Parameters.Add("@ReturnVal", SqlDbType.Int);
                retValP.Direction = ParameterDirection.ReturnValue;

                sqlCommand.ExecuteNonQuery();
                retVal = (int)retValP.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(sqlConnection);
            }

            return retVal == 1;
        }
    }
}
