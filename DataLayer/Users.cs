/*
 * Reads and writes user accounts and their related data in SQL Server, mostly through stored
 * procedures, and maps the returned rows onto the Models user types. Each database method gets its
 * own connection from OpenConnection, builds its commands, and passes the connection to
 * CloseConnection in a finally block, so no connection is shared between methods. Reads that
 * return several result sets name their tables through adapter mappings, and ProcessUsersDataSet
 * then attaches each child table's rows to the matching user row in memory by UserID. Every path
 * that writes a password stores GetHash(password + salt), with a fresh GUID string as salt in the
 * UserGuid column. Every login or comparison path rebuilds that same concatenation and compares
 * hashes. The static helpers at the end check password rules in memory and never touch the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;
using System.Net.Mail;
using Models;
using Newtonsoft.Json;
using CommonDLL;
using System.Threading.Tasks;

namespace DataLayer
{
    /// <summary>
    /// Inherits OpenConnection and CloseConnection from BaseClass and declares no fields of its
    /// own, so an instance carries no state between calls and each method stands alone.
    /// </summary>
    public class Users : BaseClass
    {
        /// <summary>
        /// Get a user by userID
        /// </summary>
        /// <param name="userID">UserID</param>
        /// <returns>User object</returns>
        public User getUser(int userID, bool returnAllDeliveryAddresses, int? distributorUserID = null)
        {
            // Stays null unless the procedure returns at least one user row, so callers must
            // handle a null result for an unknown or filtered-out UserID.
            User user = null;
            List<User> users = new List<User>();
            DataSet ds = new DataSet();
            // The connection is opened before the try, so a failure inside OpenConnection
            // propagates without reaching the finally; once the try is entered, CloseConnection
            // runs on every path, including exceptions.
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[GetUser]";
                command.Parameters.Add(new SqlParameter("UserID", userID));
                // DistributorUserID is added only when supplied; otherwise the parameter is left
                // out of the call entirely instead of being sent as NULL.
                if (distributorUserID != null)
                    command.Parameters.Add(new SqlParameter("DistributorUserID", distributorUserID));

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = command;
                // ProcessUsersDataSet looks tables up by these names, so the mappings must follow
                // the order in which GetUser returns its result sets: users, roles, tokens,
                // additional delivery addresses, product roles. A result set that never arrives
                // leaves its named table missing, and the detail branch then fails when it calls
                // Select on it.
                da.TableMappings.Add("Table", "Users");
                da.TableMappings.Add("Table1", "Roles");
                da.TableMappings.Add("Table2", "Tokens");
                da.TableMappings.Add("Table3", "AdditionalDeliveryAddresses");
                da.TableMappings.Add("Table4", "ProductRoles");
                da.Fill(ds);

                // list is false, so each user gets the full detail mapping with tokens and
                // delivery addresses, and returnAllDeliveryAddresses decides whether the user's
                // own delivery fields are prepended as an address.
                users = ProcessUsersDataSet(ds, false, returnAllDeliveryAddresses);

                if (users.Count > 0)
                {
                    // Only the first mapped user is returned; any further rows from the procedure
                    // are still parsed and then dropped.
                    user = users.First();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return user;
        }
        /// <summary>
        /// Get a deleted user by userID
        /// </summary>
        /// <param name="userID">UserID</param>
        /// <returns>User object</returns>
        public User getDeletedUser(int userID, bool returnAllDeliveryAddresses, bool? Deleted)
        {
            User user = null;
            List<User> users = new List<User>();
            DataSet ds = new DataSet();
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[GetUser]";
                command.Parameters.Add(new SqlParameter("UserID", userID));
                // Unlike getUser, Deleted is always added. A null bool? boxes to a null reference
                // rather than DBNull.Value, and SqlClient sends no value for a parameter whose
                // Value is null, so the procedure's own default applies in that case.
                command.Parameters.Add(new SqlParameter("Deleted", Deleted));

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = command;
                da.TableMappings.Add("Table", "Users");
                da.TableMappings.Add("Table1", "Roles");
                da.TableMappings.Add("Table2", "Tokens");
                da.TableMappings.Add("Table3", "AdditionalDeliveryAddresses");
                da.TableMappings.Add("Table4", "ProductRoles");
                da.Fill(ds);

                // Same five-table mapping and detail processing as getUser; the request differs
                // only by the Deleted flag, and DistributorUserID is never sent here.
                users = ProcessUsersDataSet(ds, false, returnAllDeliveryAddresses);

                if (users.Count > 0)
                {
                    user = users.First();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return user;
        }

        /// <summary>
        /// Get all users
        /// </summary>
        /// <param name="pageSize">Page size</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="deleted">Deleted or not</param>
        /// <param name="customerId">customerId</param>
        /// <param name="roleID">roleID</param>
        /// <param name="username">username</param>
        /// <param name="name">name</param>
        /// <param name="companyName">companyName</param>
        /// <param name="email">email</param>
        /// <param name="country">country</param>
        /// <param name="roleCode">roleCode</param>
        /// <returns>List of users</returns>
        public List<User> getUsers(int pageSize, int pageIndex, bool deleted, int customerID, int roleID,
            string username, string name, string companyName, string email, string country, string roleCode, bool IsRequireUsersApproved, int? distributorUserID = null, bool includChildShopUsers = false)
        {
            List<User> users = new List<User>();
            DataSet ds = new DataSet();
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[GetUsers]";
                // Paging happens in the procedure; PageSize and PageIndex go through unchecked, so
                // their base and limits are those of GetUsers.
                command.Parameters.Add(new SqlParameter("PageSize", pageSize));
                command.Parameters.Add(new SqlParameter("PageIndex", pageIndex));
                command.Parameters.Add(new SqlParameter("Deleted", deleted ? 1 : 0));
                command.Parameters.Add(new SqlParameter("CustomerID", customerID));
                command.Parameters.Add(new SqlParameter("RoleID", roleID));
                command.Parameters.Add(new SqlParameter("IsRequireUsersApproved", IsRequireUsersApproved));

                // Each text filter is added only when non-null, so null means the parameter is
                // absent; an empty string is still sent and reaches the procedure as an empty
                // filter value.
                if (username != null)
                    command.Parameters.Add(new SqlParameter("Username", username));

                if (name != null)
                    command.Parameters.Add(new SqlParameter("Name", name));

                if (companyName != null)
                    command.Parameters.Add(new SqlParameter("CompanyName", companyName));

                if (email != null)
                    command.Parameters.Add(new SqlParameter("Email", email));

                if (country != null)
                    command.Parameters.Add(new SqlParameter("CountryCode", country));

                if (roleCode != null)
                    command.Parameters.Add(new SqlParameter("RoleCode", roleCode));

                if (distributorUserID != null)
                    command.Parameters.Add(new SqlParameter("DistributorUserID", distributorUserID));

                // The flag is converted to 1 or 0 and always sent, so the procedure always
                // receives an explicit value for it.
                command.Parameters.Add(new SqlParameter("IncludChildShopUsers", includChildShopUsers ? 1 : 0));

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = command;
                // Only three result sets are mapped here. That matches the list branch of
                // ProcessUsersDataSet, which reads Users, Roles and ProductRoles but never Tokens
                // or AdditionalDeliveryAddresses.
                da.TableMappings.Add("Table", "Users");
                da.TableMappings.Add("Table1", "Roles");
                da.TableMappings.Add("Table2", "ProductRoles");
                da.Fill(ds);

                // list is true, so rows get the list mapping with customer name, total item count
                // and website, and the delivery-address flag has no effect.
                users = ProcessUsersDataSet(ds, true, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return users;
        }

        /// <summary>
        /// Processes the dataset with Users, Roles and Tokens to a list of User objects
        /// </summary>
        /// <param name="ds">dataset</param>
        /// <returns>List of User objects</returns>
        public List<User> ProcessUsersDataSet(DataSet ds, bool list, bool returnAllDeliveryAddresses)
        {
            // Builds one User per row of the Users table and attaches the child rows that carry
            // the same UserID. Columns read without a Columns.Contains check must be present in
            // the result set, or the DataRow indexer throws ArgumentException; those guarded by
            // Contains are optional.
            List<User> users = new List<User>();

            // Row order is kept, so the order the procedure returns is the order of the resulting
            // list.
            foreach (DataRow dr in ds.Tables["Users"].Rows)
            {

                // list picks the lighter mapping used for paged lists; the else branch is the
                // detail mapping used for single-user reads, which also derives flags and the
                // address list.
                if (list)
                {
                    // Direct casts such as (int)dr["UserID"], (bool)dr["FirstLogin"] and
                    // (bool?)dr["isTermsAndPolicyAccepted"] throw InvalidCastException on DBNull,
                    // so those columns must be non-null. Strings read with ToString turn DBNull
                    // into "", while those tested against DBNull.Value first become null. Child
                    // rows are found with DataTable.Select: for UserID 42 the filter is "UserID =
                    // 42", which returns only that user's roles and product roles.
                    User user = new Models.User()
                    {
                        UserID = (int)dr["UserID"],
                        Password = dr["Password"].ToString(),
                        HashKey = dr["UserGuid"].ToString(),
                        CustomerID = (int)dr["CustomerID"],
                        CustomerName = dr["CustomerName"] != System.DBNull.Value ?dr["CustomerName"].ToString():null,
                        LanguageID = (int)dr["LanguageID"],
                        CurrencyID = (int)dr["CurrencyID"],
                        UserLanguageCode = dr["UserLanguageCode"] != System.DBNull.Value ? dr["UserLanguageCode"].ToString() : null,
                        UserCurrencyCode = dr["UserCurrencyCode"] != System.DBNull.Value ? dr["UserCurrencyCode"].ToString() : null,
                        Name = dr["Name"].ToString(),
                        JobPosition = dr["JobPosition"].ToString(),
                        CompanyName = dr["CompanyName"].ToString(),
                        PhoneNumber = dr["PhoneNumber"].ToString(),
                        UserName = dr["Username"].ToString(),
                        Email = dr["Email"].ToString(),
                        EmailForInvoices = dr["EmailForInvoices"].ToString(),
                        Address = dr["Address"].ToString(),
                        Address2 = dr["Address2"].ToString(),
                        Address3 = dr["Address3"].ToString(),
                        City = dr["City"].ToString(),
                        PostalCode = dr["PostalCode"].ToString(),
                        Country = dr["Country"].ToString(),
                        DeliveryCompanyName = dr["DeliveryCompanyName"].ToString(),
                        DeliveryPhoneNumber = dr["DeliveryPhoneNumber"].ToString(),
                        DeliveryContactPerson = dr["DeliveryContactPerson"].ToString(),
                        DeliveryAddress = dr["DeliveryAddress"].ToString(),
                        DeliveryAddress2 = dr["DeliveryAddress2"].ToString(),
                        DeliveryAddress3 = dr["DeliveryAddress3"].ToString(),
                        DeliveryCity = dr["DeliveryCity"].ToString(),
                        DeliveryPostalCode = dr["DeliveryPostalCode"].ToString(),
                        DeliveryCountry = dr["DeliveryCountry"].ToString(),
                        DeliveryEmail = Convert.ToString(dr["DeliveryEmail"]),
                        DeliveryInstructions = Convert.ToString(dr["DeliveryInstructions"]),
                        Department = dr["Department"].ToString(),
                        Comment = dr["Comment"].ToString(),
                        ImageName = dr["ImageName"].ToString(),
                        ImageURL = dr["ImageName"] != System.DBNull.Value ? ( System.Configuration.ConfigurationManager.AppSettings["FilesURL40"] + "/UserImages/" + dr["ImageName"].ToString()) : null,
                        PanImageName = dr["PanImageName"].ToString(),
                        PanImageUrl = dr["PanImageName"] != System.DBNull.Value ? System.Configuration.ConfigurationManager.AppSettings["FilesURL40"] + "/UserDocuments/" + dr["PanImageName"].ToString() : null,
                        GSTImageName = dr["GSTImageName"].ToString(),
                        GSTImageUrl = dr["GSTImageName"] != System.DBNull.Value ? System.Configuration.ConfigurationManager.AppSettings["FilesURL40"] + "/UserDocuments/" + dr["GSTImageName"].ToString() : null,
                        ROCImageName = dr["ROCImageName"].ToString(),
                        ROCImageUrl = dr["ROCImageName"] != System.DBNull.Value ? System.Configuration.ConfigurationManager.AppSettings["FilesURL40"] + "/UserDocuments/" + dr["ROCImageName"].ToString() : null,
                        UserType = dr["UserType"].ToString(),
                        FirstLogin = (bool)dr["FirstLogin"],
                        VAT = dr["VAT"].ToString(),
                        PaymentByInvoice = dr["PaymentByInvoice"] == System.DBNull.Value ? (bool?)null : (bool)dr["PaymentByInvoice"],
                        PaymentByCard = dr["PaymentByCard"] == System.DBNull.Value ? (bool?)null : (bool)dr["PaymentByCard"],
                        isDeleted = dr["isDeleted"] == System.DBNull.Value ? (bool?)null : (bool)dr["isDeleted"],
                        TotalItemsCount = dr["TotalItemsCount"] != DBNull.Value ? (int?)dr["TotalItemsCount"] : null,
                        isSameAsInvoiceAddress = dr["isSameAsInvoiceAddress"] == System.DBNull.Value ? (bool?)null : (bool)dr["isSameAsInvoiceAddress"],
                        UserCreatedDate = dr["UserCreatedDate"] == System.DBNull.Value ? (DateTime?)null : (DateTime)dr["UserCreatedDate"],
                        LastActivityDate = dr["LastActivityDate"] == System.DBNull.Value ? (DateTime?)null : (DateTime)dr["LastActivityDate"],
                        isTermsAndPolicyAccepted = (bool?)dr["isTermsAndPolicyAccepted"],
                        SupplierID = dr["SupplierID"] != System.DBNull.Value ? (int?)dr["SupplierID"] : null,
                        UndersupplierID = dr["UndersupplierID"] != System.DBNull.Value ? (int?)dr["UndersupplierID"] : null,
                        CustomerTheme = dr["CustomerTheme"].ToString(),
                        CustomerImage = dr["CustomerImage"].ToString(),
                        DomainName = dr["DomainName"].ToString(),
                        ContactNumber = dr["ContactNumber"].ToString(),
                        ContactEmail = dr["ContactEmail"].ToString(),
                        EANNumber = dr["EANNumber"].ToString(),
                        DiscountPercentage = ds.Tables["Users"].Columns.Contains("DiscountPercentage") ?
                        (dr["DiscountPercentage"] != System.DBNull.Value ? (double?)dr["DiscountPercentage"] : null) : null,
                        Roles = new Roles().ProcessDataRows(ds.Tables["Roles"].Select(string.Format("UserID = {0}", (int)dr["UserID"]))),
                        ProductRoles = ProcessProductRoles(ds.Tables["ProductRoles"].Select(string.Format("UserID = {0}", (int)dr["UserID"]))),
                        IsWebshopDropdownEnableStatus = (bool?)dr["IsWebshopDropdownEnableStatus"],
                        IsOpenBookEnableStatus = (bool?)dr["IsOpenBookEnableStatus"],
                        CustomerWebsite = dr["CustomerWebsite"].ToString(),
                        RewardPoints = dr.Table.Columns.Contains("RewardPoints") ? (dr["RewardPoints"] == System.DBNull.Value ? 0 : Convert.ToDecimal(dr["RewardPoints"])) : 0,
                        InitialReward = dr.Table.Columns.Contains("InitialReward") ? (dr["InitialReward"] == System.DBNull.Value ? 0 : Convert.ToDecimal(dr["InitialReward"])) : 0,
                        InitialPointAdded = dr.Table.Columns.Contains("InitialPointAdded") ? (dr["InitialPointAdded"] == System.DBNull.Value ? null : Convert.ToString(dr["InitialPointAdded"])) : null,
                        KYCStatus = dr.Table.Columns.Contains("KYCStatus") ? (dr["KYCStatus"] == System.DBNull.Value ? false : Convert.ToBoolean(dr["KYCStatus"])) : false,
                        FirstName = dr.Table.Columns.Contains("FirstName") ? (dr["FirstName"] == System.DBNull.Value ? "" : Convert.ToString(dr["FirstName"])) : "",
                        LastName = dr.Table.Columns.Contains("LastName") ? (dr["LastName"] == System.DBNull.Value ? "" : Convert.ToString(dr["LastName"])) : "",
                        Salutation = dr.Table.Columns.Contains("Salutation") ? (dr["Salutation"] == System.DBNull.Value ? "" : Convert.ToString(dr["Salutation"])) : "",
                        InvoiceDiscount = dr["InvoiceDiscount"] == System.DBNull.Value ? (bool?)null : (bool)dr["InvoiceDiscount"],
                        ProductsCategoryID = dr["ProductsCategoryID"] != System.DBNull.Value ? (int?)dr["ProductsCategoryID"] : null
                    };

                    // The list branch adds the user without deriving isSupplierAdmin,
                    // isWebshopDistributor, tokens or the address list, so those stay at their
                    // model defaults in list results.
                    users.Add(user);
                }
                else
                {
                    // The detail mapping has its own defaults: IsRequireUsersApproved becomes true
                    // and RequireUsersApproval false when the column is DBNull. Image and document
                    // URLs are built only for a non-null file name, as the FilesURL40 app setting
                    // plus a folder; for ImageName "a.png" ImageURL is that setting followed by
                    // "/UserImages/a.png", while ImageName itself becomes "" on DBNull.
                    // RewardPoints, KYCStatus, FirstName and the other guarded columns fall back
                    // to 0, false, "" or null when absent.
                    User user = new Models.User()
                    {
                        UserID = (int)dr["UserID"],
                        Password = dr["Password"].ToString(),
                        HashKey = dr["UserGuid"].ToString(),
                        CustomerID = (int)dr["CustomerID"],
                        LanguageID = (int)dr["LanguageID"],
                        CurrencyID = (int)dr["CurrencyID"],
                        UserLanguageCode = dr["UserLanguageCode"] != System.DBNull.Value ? dr["UserLanguageCode"].ToString() : null,
                        UserCurrencyCode = dr["UserCurrencyCode"] != System.DBNull.Value ? dr["UserCurrencyCode"].ToString() : null,
                        Name = dr["Name"].ToString(),
                        JobPosition = dr["JobPosition"].ToString(),
                        CompanyName = dr["CompanyName"].ToString(),
                        PhoneNumber = dr["PhoneNumber"].ToString(),
                        UserName = dr["Username"].ToString(),
                        Email = dr["Email"].ToString(),
                        EmailForInvoices = dr["EmailForInvoices"].ToString(),
                        Address = dr["Address"].ToString(),
                        Address2 = dr["Address2"].ToString(),
                        Address3 = dr["Address3"].ToString(),
                        City = dr["City"].ToString(),
                        PostalCode = dr["PostalCode"].ToString(),
                        Country = dr["Country"].ToString(),
                        DeliveryCompanyName = dr["DeliveryCompanyName"].ToString(),
                        DeliveryPhoneNumber = dr["DeliveryPhoneNumber"].ToString(),
                        DeliveryContactPerson = dr["DeliveryContactPerson"].ToString(),
                        DeliveryAddress = dr["DeliveryAddress"].ToString(),
                        DeliveryAddress2 = dr["DeliveryAddress2"].ToString(),
                        DeliveryAddress3 = dr["DeliveryAddress3"].ToString(),
                        DeliveryCity = dr["DeliveryCity"].ToString(),
                        DeliveryPostalCode = dr["DeliveryPostalCode"].ToString(),
                        DeliveryCountry = dr["DeliveryCountry"].ToString(),
                        DeliveryEmail = Convert.ToString(dr["DeliveryEmail"]),
                        DeliveryInstructions = Convert.ToString(dr["DeliveryInstructions"]),
                        Department = dr["Department"].ToString(),
                        Comment = dr["Comment"].ToString(),
                        ImageName = dr["ImageName"].ToString(),
                        ImageURL = dr["ImageName"] != System.DBNull.Value ? ( System.Configuration.ConfigurationManager.AppSettings["FilesURL40"] + "/UserImages/" + dr["ImageName"].ToString()) : null,
                        PanImageName = dr["PanImageName"].ToString(),
                        PanImageUrl = dr["PanImageName"] != System.DBNull.Value ? System.Configuration.ConfigurationManager.AppSettings["FilesURL40"] + "/UserDocuments/" + dr["PanImageName"].ToString() : null,
                        GSTImageName = dr["GSTImageName"].ToString(),
                        GSTImageUrl = dr["GSTImageName"] != System.DBNull.Value ? System.Configuration.ConfigurationManager.AppSettings["FilesURL40"] + "/UserDocuments/" + dr["GSTImageName"].ToString() : null,
                        ROCImageName = dr["ROCImageName"].ToString(),
                        ROCImageUrl = dr["ROCImageName"] != System.DBNull.Value ? System.Configuration.ConfigurationManager.AppSettings["FilesURL40"] + "/UserDocuments/" + dr["ROCImageName"].ToString() : null,
                        UserType = dr["UserType"].ToString(),
                        FirstLogin = (bool)dr["FirstLogin"],
                        VAT = dr["VAT"].ToString(),
                        PaymentByInvoice = dr["PaymentByInvoice"] == System.DBNull.Value ? (bool?)null : (bool)dr["PaymentByInvoice"],
                        PaymentByCard = dr["PaymentByCard"] == System.DBNull.Value ? (bool?)null : (bool)dr["PaymentByCard"],
                        isDeleted = dr["isDeleted"] == System.DBNull.Value ? (bool?)null : (bool)dr["isDeleted"],
                        CountryName = dr["CountryName"].ToString(),
                        DeliveryCountryName = dr["DeliveryCountryName"].ToString(),
                        UserActiveBudgetID = dr["UserActiveBudgetID"] == System.DBNull.Value ? (int?)null : (int)dr["UserActiveBudgetID"],
                        isSameAsInvoiceAddress = dr["isSameAsInvoiceAddress"] == System.DBNull.Value ? (bool?)null : (bool)dr["isSameAsInvoiceAddress"],
                        UserCreatedDate = dr["UserCreatedDate"] == System.DBNull.Value ? (DateTime?)null : (DateTime)dr["UserCreatedDate"],
                        LastActivityDate = dr["LastActivityDate"] == System.DBNull.Value ? (DateTime?)null : (DateTime)dr["LastActivityDate"],
                        isTermsAndPolicyAccepted = (bool?)dr["isTermsAndPolicyAccepted"],
                        IsRequireUsersApproved = dr["IsRequireUsersApproved"] != System.DBNull.Value ? (bool?)dr["IsRequireUsersApproved"] : true,
                        RequireUsersApproval = dr["RequireUsersApproval"] != System.DBNull.Value ? (bool?)dr["RequireUsersApproval"] : false,
                        SupplierID = dr["SupplierID"] != System.DBNull.Value ? (int?)dr["SupplierID"] : null,
                        UndersupplierID = dr["UndersupplierID"] != System.DBNull.Value ? (int?)dr["UndersupplierID"] : null,
                        CustomerTheme = dr["CustomerTheme"].ToString(),
                        CustomerImage = dr["CustomerImage"].ToString(),
                        DomainName = dr["DomainName"].ToString(),
                        ContactNumber = dr["ContactNumber"].ToString(),
                        ContactEmail = dr["ContactEmail"].ToString(),
                        EANNumber = dr["EANNumber"].ToString(),
                        DiscountPercentage = ds.Tables["Users"].Columns.Contains("DiscountPercentage") ?
                        (dr["DiscountPercentage"] != System.DBNull.Value ? (double?)dr["DiscountPercentage"] : null) : null,
                        Roles = new Roles().ProcessDataRows(ds.Tables["Roles"].Select(string.Format("UserID = {0}", (int)dr["UserID"]))),
                        Tokens = ProcessTokenRows(ds.Tables["Tokens"].Select(string.Format("UserID = {0}", (int)dr["UserID"]))),
                        DeliveryAddresses = ProcessDeliveryAddressesRows(ds.Tables["AdditionalDeliveryAddresses"].Select(string.Format("UserID = {0}", (int)dr["UserID"]))),
                        ProductRoles = ProcessProductRoles(ds.Tables["ProductRoles"].Select(string.Format("UserID = {0}", (int)dr["UserID"]))),
                        IsWebshopDropdownEnableStatus = (bool?)dr["IsWebshopDropdownEnableStatus"],
                        IsOpenBookEnableStatus = (bool?)dr["IsOpenBookEnableStatus"],
                        RewardPoints = dr.Table.Columns.Contains("RewardPoints") ? (dr["RewardPoints"] == System.DBNull.Value ? 0 : Convert.ToDecimal(dr["RewardPoints"])) : 0,
                        InitialReward = dr.Table.Columns.Contains("InitialReward") ? (dr["InitialReward"] == System.DBNull.Value ? 0 : Convert.ToDecimal(dr["InitialReward"])) : 0,
                        InitialPointAdded = dr.Table.Columns.Contains("InitialPointAdded") ? (dr["InitialPointAdded"] == System.DBNull.Value ? null : Convert.ToString(dr["InitialPointAdded"])) : null,
                        KYCStatus = dr.Table.Columns.Contains("KYCStatus") ? (dr["KYCStatus"] == System.DBNull.Value ? false : Convert.ToBoolean(dr["KYCStatus"])) : false,
                        FirstName = dr.Table.Columns.Contains("FirstName") ? (dr["FirstName"] == System.DBNull.Value ? "" : Convert.ToString(dr["FirstName"])) : "",
                        LastName = dr.Table.Columns.Contains("LastName") ? (dr["LastName"] == System.DBNull.Value ? "" : Convert.ToString(dr["LastName"])) : "",
                        Salutation = dr.Table.Columns.Contains("Salutation") ? (dr["Salutation"] == System.DBNull.Value ? "" : Convert.ToString(dr["Salutation"])) : "",
                        InvoiceDiscount = dr["InvoiceDiscount"] == System.DBNull.Value ? (bool?)null : (bool)dr["InvoiceDiscount"],
                        ProductsCategoryID = dr["ProductsCategoryID"] != System.DBNull.Value ? (int?)dr["ProductsCategoryID"] : null
                    };

                    // A user counts as a supplier admin when either supplier id is set; SupplierID
                    // null with UndersupplierID 7 gives true, both null gives false.
                    user.isSupplierAdmin = user.SupplierID != null || user.UndersupplierID != null;
                    // The role code is lowered before the comparison, so "Webshop_Distributor" and
                    // "webshop_distributor" both set the flag.
                    user.isWebshopDistributor = user.Roles.FirstOrDefault(r => r.Code.ToLower() == "webshop_distributor") != null;

                    // When requested, the user's own delivery fields become one more address
                    // entry, so the list holds every delivery address of the user.
                    if (returnAllDeliveryAddresses)
                    {
                        UserDeliveryAddress currentAddress = new UserDeliveryAddress();
                        currentAddress.UserID = user.UserID;
                        currentAddress.DeliveryCompanyName = user.DeliveryCompanyName;
                        currentAddress.DeliveryContactPerson = user.DeliveryContactPerson;
                        currentAddress.DeliveryAddress = user.DeliveryAddress;
                        currentAddress.DeliveryAddress2 = user.DeliveryAddress2;
                        currentAddress.DeliveryAddress3 = user.DeliveryAddress3;
                        currentAddress.DeliveryCity = user.DeliveryCity;
                        currentAddress.DeliveryPostalCode = user.DeliveryPostalCode;
                        currentAddress.DeliveryCountry = user.DeliveryCountry;
                        currentAddress.DeliveryCountryName = user.DeliveryCountryName;
                        currentAddress.DeliveryPhoneNumber = user.DeliveryPhoneNumber;
                        currentAddress.DeliveryEmail = user.DeliveryEmail;
                        currentAddress.DeliveryInstructions = user.DeliveryInstructions;
                        // Marked as not additional, which separates it from the rows that came
                        // from the additional-addresses table.
                        currentAddress.isAdditionalAddress = false;

                        // The user's own address is the default only when no additional address is
                        // flagged default. With two additional addresses and neither default, this
                        // one becomes default; if one of them is default, this one is not, so this
                        // step never adds a second default.
                        currentAddress.isDefaultAddress = user.DeliveryAddresses.FirstOrDefault(x => x.isDefaultAddress == true) == null;

                        // Inserted at index 0, so the user's own address always comes first, ahead
                        // of the additional ones in their procedure order.
                        user.DeliveryAddresses.Insert(0, currentAddress);
                    }
                    // An active budget forces PaymentByInvoice to true, overriding whatever the
                    // PaymentByInvoice column held, including null.
                    if (user.UserActiveBudgetID != null)
                    {
                        user.PaymentByInvoice = true;
                    }
                    users.Add(user);
                }
            }


            // Returns an empty list, not null, when the Users table has no rows.
            return users;
        }
        /// <summary>
        /// Get Users Widget Data
        /// </summary>
        /// <param name="pageSize">Page size</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="customerId">customerId</param>
        /// <returns>List of users</returns>
        public List<User> GetUsersWidgetData(int pageSize, int pageIndex, int? customerID, bool includChildShopUsers = false, bool showDeletedUsers = false)
        {
            List<User> users = new List<User>();
            DataSet ds = new DataSet();
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                // Only the Users table is mapped, and ProcessUsersWidgetDataSet reads only that
                // table.
                command.CommandText = "[dbo].[GetUsersInactiveMoreThan12Months]";
                command.Parameters.Add(new SqlParameter("PageSize", pageSize));
                command.Parameters.Add(new SqlParameter("PageIndex", pageIndex));
                // Unlike getUsers, the customer id is nullable here and is always added; a null
                // goes out as a parameter without a value.
                command.Parameters.Add(new SqlParameter("CustomerID", customerID));
                command.Parameters.Add(new SqlParameter("IncludChildShopUsers", includChildShopUsers ? 1 : 0));
                command.Parameters.Add(new SqlParameter("ShowDeletedUsers", showDeletedUsers ? 1 : 0));

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = command;
                da.TableMappings.Add("Table", "Users");
                da.Fill(ds);

                users = ProcessUsersWidgetDataSet(ds);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return users;
        }

        /// <summary>
        /// Processes the dataset with Users, 
        /// </summary>
        /// <param name="ds">dataset</param>
        /// <returns>List of User objects</returns>
        public List<User> ProcessUsersWidgetDataSet(DataSet ds)
        {
            // Maps only the columns needed for a summary row; every other User property stays at
            // its model default.
            List<User> users = new List<User>();

            foreach (DataRow dr in ds.Tables["Users"].Rows)
            {
                // The lookup "Inactivemonths" uses a lowercase m; DataRow column lookup falls back
                // to a case-insensitive match, so a column named InactiveMonths still resolves.
                User user = new Models.User()
                {
                    UserID = (int)dr["UserID"],
                    CustomerID = (int)dr["CustomerID"],
                    CustomerName = dr["CustomerName"] != System.DBNull.Value ? dr["CustomerName"].ToString() : null,
                    UserName = dr["Username"].ToString(),
                    Name = dr["Name"].ToString(),
                    CompanyName = dr["CompanyName"].ToString(),
                    Email = dr["Email"].ToString(),
                    Country = dr["Country"].ToString(),
                    UserCreatedDate = dr["UserCreatedDate"] == System.DBNull.Value ? (DateTime?)null : (DateTime)dr["UserCreatedDate"],
                    LastActivityDate = dr["LastActivityDate"] == System.DBNull.Value ? (DateTime?)null : (DateTime)dr["LastActivityDate"],
                    InactiveDays = dr["InactiveDays"] != System.DBNull.Value ? (decimal?)dr["InactiveDays"] : null,
                    InactiveMonths = dr["Inactivemonths"] != System.DBNull.Value ? (decimal?)dr["Inactivemonths"] : null,
                    TotalItemsCount = dr["TotalItemsCount"] != System.DBNull.Value ? (int?)dr["TotalItemsCount"] : null
                };

                // Days and months are rounded to one decimal with Math.Round's default
                // round-half-to-even rule: 12.35 becomes 12.4 and 12.25 becomes 12.2.
                if (user.InactiveDays != null)
                {
                    user.InactiveDays = Math.Round((decimal)user.InactiveDays, 1);
                }
                if (user.InactiveMonths != null)
                {
                    user.InactiveMonths = Math.Round((decimal)user.InactiveMonths, 1);
                }


                users.Add(user);
            }


            return users;
        }

        /// <summary>
        /// Processes the Tokens of the related DataRows
        /// </summary>
        /// <param name="rows">DataRows containing Tokens related to user</param>
        /// <returns>List of Tokens</returns>
        private List<string> ProcessTokenRows(IEnumerable<DataRow> rows)
        {
            // A DBNull token is added as null rather than skipped, so the list has exactly one
            // entry per matching token row.
            List<string> tokens = new List<string>();

            foreach (DataRow dr in rows)
            {
                string token = dr["Token"] != System.DBNull.Value ? dr["Token"].ToString() : null;
                tokens.Add(token);
            }

            return tokens;
        }

        /// <summary>
        /// Processes the Delivery Addresses of the related DataRows
        /// </summary>
        /// <param name="rows">DataRows containing Delivery Addresses related to user</param>
        /// <returns>List of Delivery Addresses</returns>
        private List<UserDeliveryAddress> ProcessDeliveryAddressesRows(IEnumerable<DataRow> rows)
        {
            // Both flags are cast directly, so isAdditionalAddress and isDefaultAddress must be
            // non-null in the result set, and so must UsersDeliveryAddressID and UserID; string
            // columns become "" on DBNull.
            List<UserDeliveryAddress> deliveryAddresses = new List<UserDeliveryAddress>();

            foreach (DataRow dr in rows)
            {
                UserDeliveryAddress deliveryAddress = new UserDeliveryAddress()
                {
                    UsersDeliveryAddressID = (int)dr["UsersDeliveryAddressID"],
                    UserID = (int)dr["UserID"],
                    DeliveryCompanyName = dr["DeliveryCompanyName"].ToString(),
                    DeliveryContactPerson = dr["DeliveryContactPerson"].ToString(),
                    DeliveryAddress = dr["DeliveryAddress"].ToString(),
                    DeliveryAddress2 = dr["DeliveryAddress2"].ToString(),
                    DeliveryAddress3 = dr["DeliveryAddress3"].ToString(),
                    DeliveryCity = dr["DeliveryCity"].ToString(),
                    DeliveryPostalCode = dr["DeliveryPostalCode"].ToString(),
                    DeliveryCountry = dr["DeliveryCountry"].ToString(),
                    DeliveryCountryName = dr["DeliveryCountryName"].ToString(),
                    DeliveryPhoneNumber = dr["DeliveryPhoneNumber"].ToString(),
                    DeliveryEmail = dr["DeliveryEmail"].ToString(),
                    DeliveryInstructions = dr["DeliveryInstructions"].ToString(),
                    isAdditionalAddress = (bool)dr["isAdditionalAddress"],
                    isDefaultAddress = (bool)dr["isDefaultAddress"]
                };

                deliveryAddresses.Add(deliveryAddress);
            }

            return deliveryAddresses;
        }

        /// <summary>
        /// Turns product-role rows already filtered to one user into id and name pairs;
        /// ProductRoleID must be non-null, and an empty row set yields an empty list.
        /// </summary>
        private List<User_ProductRole> ProcessProductRoles(IEnumerable<DataRow> rows)
        {
            List<User_ProductRole> productRoles = new List<User_ProductRole>();

            foreach (DataRow dr in rows)
            {
                User_ProductRole productRole = new User_ProductRole()
                {
                    ProductRoleID = (int)dr["ProductRoleID"],
                    ProductRoleName = dr["ProductRoleName"].ToString(),
                };

                productRoles.Add(productRole);
            }

            return productRoles;
        }


        /// <summary>
        /// Get Search Users
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="customerId">customerId</param>
        /// <returns>List of search user</returns>
        public List<SearchUsers> getSearchUsers(string name, int customerID)
        {
            List<SearchUsers> users = new List<SearchUsers>();
            DataSet ds = new DataSet();
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[GetSearchUsers]";
                // The search text goes to the procedure as given; any matching rule, such as
                // partial names, is applied by GetSearchUsers.
                command.Parameters.Add(new SqlParameter("SearchName", name));
                command.Parameters.Add(new SqlParameter("CustomerID", customerID));

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = command;
                // No table mapping is set, so the first result set keeps its default name and
                // ProcessSearchUsersDataSet reads it by index 0.
                da.Fill(ds);

                users = ProcessSearchUsersDataSet(ds);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return users;
        }

        /// <summary>
        /// Processes the dataset with Users
        /// </summary>
        /// <param name="ds">dataset</param>
        /// <returns>List of SearchUsers objects</returns>
        public List<SearchUsers> ProcessSearchUsersDataSet(DataSet ds)
        {
            // The Email column fills EmailID; UserID and CustomerID are cast directly and must be
            // non-null.
            List<SearchUsers> users = new List<SearchUsers>();

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                SearchUsers user = new SearchUsers()
                {
                    UserID = (int)dr["UserID"],
                    Name = dr["Name"].ToString(),
                    EmailID = dr["Email"].ToString(),
                    UserType = dr["UserType"].ToString(),
                    CustomerID = (int)dr["CustomerID"]
                };

                users.Add(user);
            }

            return users;
        }

        /// <summary>
        /// Create a user
        /// </summary>
        /// <param name="user">User object</param>
        public int? createUser(User user)
        {
            // Returns null both for a null user and when the procedure leaves the UserID output as
            // DBNull, so a null result does not by itself say which case occurred.
            if (user == null) return null;

            // The uniqueness check runs on its own connection before the insert and counts only
            // users not marked deleted, so a deleted account's username can be taken again in the
            // same web shop. A taken pair throws with the message shown.
            if (!isUsernameCustomerPairUnique(user.UserName, user.CustomerID))
            {
                throw new Exception("User with this username already exists on this web shop. Please enter different username.");
            }

            int? userID = null;

            // The salt is a fresh GUID string in its default 36-character hyphenated form, stored
            // in UserGuid next to the hash. The hash is GetHash(password + salt) in that order;
            // loginUser and the other checks concatenate the same way, so changing the order or
            // format here makes every later login fail.
            Guid g = Guid.NewGuid();
            string hashedPassword = GetHash(user.Password + g.ToString());

            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[CreateUser]";
                command.Parameters.Add(new SqlParameter("Password", hashedPassword));
                command.Parameters.Add(new SqlParameter("UserGuid", g.ToString()));
                command.Parameters.Add(new SqlParameter("Name", user.Name));
                command.Parameters.Add(new SqlParameter("JobPosition", user.JobPosition));
                command.Parameters.Add(new SqlParameter("CompanyName", user.CompanyName));
                command.Parameters.Add(new SqlParameter("PhoneNumber", user.PhoneNumber));
                command.Parameters.Add(new SqlParameter("Username", user.UserName));
                command.Parameters.Add(new SqlParameter("Email", Utils.EmptyString2DBNull(user.Email)));
                command.Parameters.Add(new SqlParameter("EmailForInvoices", Utils.EmptyString2DBNull(user.EmailForInvoices)));
                command.Parameters.Add(new SqlParameter("Address", user.Address));
                command.Parameters.Add(new SqlParameter("Address2", user.Address2));
                command.Parameters.Add(new SqlParameter("Address3", user.Address3));
                command.Parameters.Add(new SqlParameter("City", user.City));
                command.Parameters.Add(new SqlParameter("PostalCode", user.PostalCode));
                command.Parameters.Add(new SqlParameter("Country", user.Country));
                command.Parameters.Add(new SqlParameter("CountryID", user.CountryID));
                command.Parameters.Add(new SqlParameter("DeliveryCompanyName", user.DeliveryCompanyName));
                command.Parameters.Add(new SqlParameter("DeliveryPhoneNumber", user.DeliveryPhoneNumber));
                command.Parameters.Add(new SqlParameter("DeliveryContactPerson", user.DeliveryContactPerson));
                command.Parameters.Add(new SqlParameter("DeliveryAddress", user.DeliveryAddress));
                command.Parameters.Add(new SqlParameter("DeliveryAddress2", user.DeliveryAddress2));
                command.Parameters.Add(new SqlParameter("DeliveryAddress3", user.DeliveryAddress3));
                command.Parameters.Add(new SqlParameter("DeliveryCity", user.DeliveryCity));
                command.Parameters.Add(new SqlParameter("DeliveryPostalCode", user.DeliveryPostalCode));
                command.Parameters.Add(new SqlParameter("DeliveryCountry", user.DeliveryCountry));
                command.Parameters.Add(new SqlParameter("DeliveryCountryID", user.DeliveryCountryID));
                command.Parameters.Add(new SqlParameter("DeliveryEmail", Utils.EmptyString2DBNull(user.DeliveryEmail)));
                command.Parameters.Add(new SqlParameter("DeliveryInstructions", Utils.EmptyString2DBNull(user.DeliveryInstructions)));
                command.Parameters.Add(new SqlParameter("Department", user.Department));
                command.Parameters.Add(new SqlParameter("Comment", user.Comment));
                command.Parameters.Add(new SqlParameter("ImageName", user.ImageName));
                command.Parameters.Add(new SqlParameter("UserType", user.UserType));
                command.Parameters.Add(new SqlParameter("FirstLogin", user.FirstLogin));
                command.Parameters.Add(new SqlParameter("VAT", user.VAT));
                command.Parameters.Add(new SqlParameter("PaymentByInvoice", user.PaymentByInvoice));
                command.Parameters.Add(new SqlParameter("PaymentByCard", user.PaymentByCard));
                command.Parameters.Add(new SqlParameter("CustomerID", user.CustomerID));
                command.Parameters.Add(new SqlParameter("LanguageID", user.LanguageID));
                command.Parameters.Add(new SqlParameter("CurrencyID", user.CurrencyID));
                command.Parameters.Add(new SqlParameter("isDeleted", user.isDeleted));
                command.Parameters.Add(new SqlParameter("RoleCode", user.RoleCode));
                command.Parameters.Add(new SqlParameter("isSameAsInvoiceAddress", user.isSameAsInvoiceAddress));
                // isTermsAndPolicyAccepted is never sent as null: a missing value goes out as
                // false.
                command.Parameters.Add(new SqlParameter("isTermsAndPolicyAccepted", user.isTermsAndPolicyAccepted.HasValue ? user.isTermsAndPolicyAccepted : false));
                command.Parameters.Add(new SqlParameter("IsRequireUsersApproved", user.IsRequireUsersApproved));
                command.Parameters.Add(new SqlParameter("SupplierID", user.SupplierID));
                command.Parameters.Add(new SqlParameter("UndersupplierID", user.UndersupplierID));
                command.Parameters.Add(new SqlParameter("EANNumber", Utils.EmptyString2DBNull(user.EANNumber)));
                command.Parameters.Add(new SqlParameter("DiscountPercentage", user.DiscountPercentage));
                command.Parameters.Add(new SqlParameter("RewardPoints", user.RewardPoints));
                command.Parameters.Add(new SqlParameter("FirstName", user.FirstName));
                command.Parameters.Add(new SqlParameter("LastName", user.LastName));
                command.Parameters.Add(new SqlParameter("PanNumber", user.PanNumer));
                command.Parameters.Add(new SqlParameter("WorkSite", user.WorkSite));
                command.Parameters.Add(new SqlParameter("PanImageName", user.PanImageName));
                command.Parameters.Add(new SqlParameter("GSTImageName", user.GSTImageName));
                command.Parameters.Add(new SqlParameter("ROCImageName", user.ROCImageName));
                command.Parameters.Add(new SqlParameter("KYCStatus", user.KYCStatus));
                command.Parameters.Add(new SqlParameter("Salutation", user.Salutation));
                command.Parameters.Add(new SqlParameter("CampaignId", user.CampaignId));
                // UserID is an output parameter filled by CreateUser and is readable only after
                // ExecuteNonQuery has returned.
                SqlParameter userIDParam = command.Parameters.Add(new SqlParameter("UserID", SqlDbType.Int));
                userIDParam.Direction = ParameterDirection.Output;
                command.ExecuteNonQuery();
                // DBNull in the output becomes null; any other value is unboxed as int.
                userID = Convert.IsDBNull(userIDParam.Value) ? (int?)null : (int)userIDParam.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return userID;
        }

        /// <summary>
        /// Check If User Exist
        /// </summary>
        /// <param name="username">username</param>
        /// <param name="customerID">customerID</param>
        /// <param name="userID">userID</param>
        /// <returns></returns>
        public bool UsernameExist(string username, int customerID, int userID)
        {
            // The result is true when the procedure returns no rows and false when it returns any,
            // so true means the username is not in use for this customer. The userID is passed
            // along to the procedure with the other two values.
            bool isUnique = true;
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[UsernameExists]";
                command.Parameters.Add(new SqlParameter("@paramUsername", username));
                command.Parameters.Add(new SqlParameter("@paramCustomerId", customerID));
                command.Parameters.Add(new SqlParameter("@paramUserId", userID));
                // Only HasRows is checked; the row contents are never read.
                SqlDataReader dr = command.ExecuteReader();
                if (dr.HasRows)
                {
                    isUnique = false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return isUnique;
        }
        /// <summary>
        /// Check if at least one web shop manager exists for the customer
        /// </summary>
        /// <param name="customerID">customerID</param>
        /// <returns></returns>
        public bool AtleastOneUserExist(int customerID)
        {
            // The role code is fixed to Webshop_Manager; the result is true as soon as
            // CheckUserExistByRoles returns any row for the customer.
            bool exists = false;
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[CheckUserExistByRoles]";
                command.Parameters.Add(new SqlParameter("RoleCode", "Webshop_Manager"));
                command.Parameters.Add(new SqlParameter("CustomerID", customerID));
                SqlDataReader dr = command.ExecuteReader();
                if (dr.HasRows)
                {
                    exists = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return exists;
        }
        /// <summary>
        /// Check if the username customer pair is unique
        /// </summary>
        /// <param name="username">Username</param>
        /// <param name="customerID">CustomerID</param>
        /// <returns>True or false</returns>
        public bool isUsernameCustomerPairUnique(string username, int? customerID)
        {
            // Uses a parameterized text query instead of a procedure and skips rows with isDeleted
            // set, so a deleted user's username counts as free. Returns true when no row matches.
            bool isUnique = true;
            SqlConnection conn = OpenConnection();

            try
            {
                using (SqlCommand cmdSQL = new SqlCommand("SELECT UserID FROM [Users] WHERE Username = @userName AND CustomerID = @customerID AND isDeleted=0", conn))
                {
                    cmdSQL.Parameters.AddWithValue("@userName", username);
                    cmdSQL.Parameters.AddWithValue("@customerID", customerID);
                    SqlDataReader dr = cmdSQL.ExecuteReader();
                    if (dr.HasRows)
                    {
                        isUnique = false;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return isUnique;
        }

        /// <summary>
        /// Check if the password username customer pair is unique
        /// </summary>
        /// <param name="password">Password</param>
        /// <param name="username">Username</param>
        /// <param name="customerID">CustomerID</param>
        /// <returns>True or false</returns>
        public bool isPasswordUsernamePairUnique(string nonHashedPassword, string username, int? customerID)
        {
            // Tells whether a plain password matches any stored hash for this username and
            // customer. Each row has its own salt, so the candidate is rehashed per row and
            // compared; one match makes the result false. Deleted rows are not filtered out here,
            // unlike isUsernameCustomerPairUnique.
            bool isUnique = true;
            SqlConnection conn = OpenConnection();

            try
            {
                using (SqlCommand cmdSQL = new SqlCommand("SELECT Password, UserGuid FROM [Users] WHERE Username=@userName AND CustomerID= @customerID", conn))
                {
                    cmdSQL.Parameters.AddWithValue("@userName", username);
                    cmdSQL.Parameters.AddWithValue("@customerID", customerID);
                    SqlDataReader dr = cmdSQL.ExecuteReader();

                    while (dr.Read())
                    {
                        string password = Convert.ToString(dr["Password"]);
                        string userGuid = Convert.ToString(dr["UserGuid"]);
                        // The plain text comes first and the row's UserGuid second, the same order
                        // createUser used to build the stored hash.
                        string mergedString = nonHashedPassword + userGuid;
                        string hashedPassword = GetHash(mergedString);

                        if (password == hashedPassword)
                        {
                            isUnique = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return isUnique;
        }

        /// <summary>
        /// Update a user
        /// </summary>
        /// <param name="user">User object</param>
        /// <param name="userID">User ID</param>
        public bool updateUser(User user, int userID)
        {
            // A null user returns false without opening a connection.
            if (user == null) return false;

            int result = 0;
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                // The password and salt are not sent here; the password is changed only through
                // the password methods, and updateUserField refuses those columns too.
                command.CommandText = "[dbo].[UpdateUser]";
                command.Parameters.Add(new SqlParameter("UserName", user.UserName));
                command.Parameters.Add(new SqlParameter("Name", user.Name));
                command.Parameters.Add(new SqlParameter("JobPosition", user.JobPosition));
                command.Parameters.Add(new SqlParameter("CompanyName", user.CompanyName));
                command.Parameters.Add(new SqlParameter("PhoneNumber", user.PhoneNumber));
                command.Parameters.Add(new SqlParameter("Email", Utils.EmptyString2DBNull(user.Email)));
                command.Parameters.Add(new SqlParameter("EmailForInvoices", Utils.EmptyString2DBNull(user.EmailForInvoices)));
                command.Parameters.Add(new SqlParameter("Address", user.Address));
                command.Parameters.Add(new SqlParameter("Address2", user.Address2));
                command.Parameters.Add(new SqlParameter("Address3", user.Address3));
                command.Parameters.Add(new SqlParameter("City", user.City));
                command.Parameters.Add(new SqlParameter("PostalCode", user.PostalCode));
                command.Parameters.Add(new SqlParameter("Country", user.Country));
                command.Parameters.Add(new SqlParameter("CountryID", user.CountryID));
                command.Parameters.Add(new SqlParameter("DeliveryCompanyName", user.DeliveryCompanyName));
                command.Parameters.Add(new SqlParameter("DeliveryPhoneNumber", user.DeliveryPhoneNumber));
                command.Parameters.Add(new SqlParameter("DeliveryContactPerson", user.DeliveryContactPerson));
                command.Parameters.Add(new SqlParameter("DeliveryAddress", user.DeliveryAddress));
                command.Parameters.Add(new SqlParameter("DeliveryAddress2", user.DeliveryAddress2));
                command.Parameters.Add(new SqlParameter("DeliveryAddress3", user.DeliveryAddress3));
                command.Parameters.Add(new SqlParameter("DeliveryCity", user.DeliveryCity));
                command.Parameters.Add(new SqlParameter("DeliveryPostalCode", user.DeliveryPostalCode));
                command.Parameters.Add(new SqlParameter("DeliveryCountry", user.DeliveryCountry));
                command.Parameters.Add(new SqlParameter("DeliveryCountryID", user.DeliveryCountryID));
                command.Parameters.Add(new SqlParameter("DeliveryEmail", Utils.EmptyString2DBNull(user.DeliveryEmail)));
                command.Parameters.Add(new SqlParameter("DeliveryInstructions", Utils.EmptyString2DBNull(user.DeliveryInstructions)));
                command.Parameters.Add(new SqlParameter("Department", user.Department));
                command.Parameters.Add(new SqlParameter("Comment", user.Comment));
                command.Parameters.Add(new SqlParameter("ImageName", user.ImageName));
                command.Parameters.Add(new SqlParameter("UserType", user.UserType));
                command.Parameters.Add(new SqlParameter("FirstLogin", user.FirstLogin));
                command.Parameters.Add(new SqlParameter("VAT", user.VAT));
                command.Parameters.Add(new SqlParameter("PaymentByInvoice", user.PaymentByInvoice));
                command.Parameters.Add(new SqlParameter("PaymentByCard", user.PaymentByCard));
                command.Parameters.Add(new SqlParameter("CustomerID", user.CustomerID));
                command.Parameters.Add(new SqlParameter("LanguageID", user.LanguageID));
                command.Parameters.Add(new SqlParameter("CurrencyID", user.CurrencyID));
                command.Parameters.Add(new SqlParameter("isDeleted", user.isDeleted));
                // The row to update is chosen by the userID argument, not by user.UserID, so when
                // the two differ the argument decides.
                command.Parameters.Add(new SqlParameter("UserID", userID));
                command.Parameters.Add(new SqlParameter("RoleCode", user.RoleCode));
                command.Parameters.Add(new SqlParameter("PreviousRoleCode", user.PreviousRoleCode));
                command.Parameters.Add(new SqlParameter("isSameAsInvoiceAddress", user.isSameAsInvoiceAddress));
                command.Parameters.Add(new SqlParameter("isTermsAndPolicyAccepted", user.isTermsAndPolicyAccepted.HasValue ? user.isTermsAndPolicyAccepted : false));
                command.Parameters.Add(new SqlParameter("IsRequireUsersApproved", user.IsRequireUsersApproved));
                command.Parameters.Add(new SqlParameter("SupplierID", user.SupplierID));
                command.Parameters.Add(new SqlParameter("UndersupplierID", user.UndersupplierID));
                command.Parameters.Add(new SqlParameter("EANNumber", Utils.EmptyString2DBNull(user.EANNumber)));
                command.Parameters.Add(new SqlParameter("DiscountPercentage", user.DiscountPercentage));
                command.Parameters.Add(new SqlParameter("RewardPoints", user.RewardPoints));
                command.Parameters.Add(new SqlParameter("PanImageName", user.PanImageName));
                command.Parameters.Add(new SqlParameter("GSTImageName", user.GSTImageName));
                command.Parameters.Add(new SqlParameter("ROCImageName", user.ROCImageName));
                command.Parameters.Add(new SqlParameter("KYCStatus", user.KYCStatus));
                command.Parameters.Add(new SqlParameter("FirstName", user.FirstName));
                command.Parameters.Add(new SqlParameter("LastName", user.LastName));
                command.Parameters.Add(new SqlParameter("Salutation", user.Salutation));
                // The procedure's RETURN value is captured through a parameter with ReturnValue
                // direction; the direction, not the name, is what binds it.
                SqlParameter returnValue = command.Parameters.Add("@ReturnVal", SqlDbType.Int);
                returnValue.Direction = ParameterDirection.ReturnValue;


                command.ExecuteNonQuery();
                result = (int)returnValue.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            // Both 1 and 2 count as success; any other return code, 0 included, gives false.
            return result == 1 || result == 2;
        }

        /// <summary>
        /// Update the language and currency of a user
        /// </summary>
        /// <param name="user">User object</param>
        /// <param name="userID">User ID</param>
        public bool updateUserLanguageAndCurrency(UserLanguageAndCurrency userLC, int userID)
        {
            if (userLC == null) return false;

            int result = 0;
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[UpdateUserLanguageAndCurrency]";
                command.Parameters.Add(new SqlParameter("LanguageID", userLC.LanguageID));
                command.Parameters.Add(new SqlParameter("CurrencyID", userLC.CurrencyID));
                command.Parameters.Add(new SqlParameter("UserID", userID));
                SqlParameter returnValue = command.Parameters.Add("@ReturnVal", SqlDbType.Int);
                returnValue.Direction = ParameterDirection.ReturnValue;


                command.ExecuteNonQuery();
                result = (int)returnValue.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            // Only a return code of exactly 1 counts as success here, unlike updateUser, which
            // also accepts 2.
            return result == 1;
        }

        /// <summary>
        /// Update a single user field
        /// </summary>
        /// <param name="user">User object</param>
        /// <param name="userID">User ID</param>
        public bool updateUserField(string field_value_pair, int userID)
        {
            // Takes one "column=value" string and writes the value to that column of one user.
            // Null input throws NullReferenceException at the Length check; input without '=' or
            // starting with '=' returns false without opening a connection.
            bool result = false;
            string field = "";
            string value = "";
            if (field_value_pair.Length > 0 && field_value_pair.IndexOf("=") > 0)
            {
                // Splitting into at most two parts keeps any later '=' in the value: "Phone=12=34"
                // gives field "Phone" and value "12=34".
                string[] tokens = field_value_pair.Split("=".ToCharArray(), 2);

                field = tokens[0];
                value = tokens[1];

                SqlConnection conn = OpenConnection();

                try
                {
                    // A column name cannot be a parameter, so it is concatenated into the SQL
                    // text; it must look like a plain identifier, a letter or underscore followed
                    // by letters, digits or underscores, and must not be UserID, Password or
                    // UserGuid in any casing. A rejected field returns false with no command run.
                    if (Regex.IsMatch(field, "^[A-Za-z_][A-Za-z0-9_]*$") && field.ToLower() != "userid" && field.ToLower() != "password" && field.ToLower() != "userguid")
                    {
                        using (SqlCommand cmdSQL = new SqlCommand("UPDATE [Users] SET " + field + " = @" + field + " WHERE UserID = @userId", conn))
                        {
                            // The parameter name reuses the field name, and the value is always
                            // sent as a string, so SQL Server converts it to the column's type; a
                            // value that cannot convert makes the command throw.
                            cmdSQL.Parameters.AddWithValue("@" + field, value);
                            cmdSQL.Parameters.AddWithValue("@userId", userID.ToString());
                            SqlDataReader dr = cmdSQL.ExecuteReader();
                            // Set to true once the command runs, whether or not a row with that
                            // UserID exists.
                            result = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    CloseConnection(conn);
                }
            }

            return result;
        }

        /// <summary>
        /// Update passwords - from plain text into hash values
        /// </summary>
        public bool updatePasswords()
        {
            // Rewrites every password whose length is not 40 as GetHash(stored value + UserGuid).
            // GetHash output is always 40 characters, 20 SHA-1 bytes as two hex digits each, which
            // is how rows already holding a hash are told apart. Returns true when at least one
            // row was rewritten, false when none qualified.
            bool result = false;
            DataSet ds = new DataSet();
            SqlConnection conn = OpenConnection();

            try
            {

                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.Text;
                command.CommandText = "SELECT UserID, Password, UserGuid FROM [Users] WHERE LEN(Password) <> 40";

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = command;
                da.TableMappings.Add("Table", "Users");
                // The adapter reads the whole result into the DataSet before the loop, so the
                // per-row UPDATE commands can use the same connection without an open reader on
                // it.
                da.Fill(ds);

                foreach (DataRow dr in ds.Tables["Users"].Rows)
                {
                    int userID = Convert.ToInt32(dr["UserID"]);
                    string oldPassword = Convert.ToString(dr["Password"]);
                    string userGuid = Convert.ToString(dr["UserGuid"]);

                    // The salt is the row's existing UserGuid, so a converted row verifies in
                    // loginUser with the same stored salt.
                    string mergedString = oldPassword + userGuid;
                    string hashedPassword = GetHash(mergedString);

                    using (SqlCommand cmdSQL = conn.CreateCommand())
                    {
                        cmdSQL.CommandType = CommandType.Text;
                        cmdSQL.CommandText = "UPDATE [Users] SET Password = @HashedPassword WHERE UserID = @userId";
                        cmdSQL.Parameters.AddWithValue("@HashedPassword", hashedPassword);
                        cmdSQL.Parameters.AddWithValue("@userId", userID.ToString());
                        cmdSQL.ExecuteNonQuery();
                        result = true;
                    }
                }
            }
            finally
            {
                // There is no catch here, so exceptions surface as thrown; rows updated before a
                // failure keep their new hash because no transaction spans the loop.
                CloseConnection(conn);
            }
            return result;
        }

        /// <summary>
        /// Deletes the user with the specified ID
        /// </summary>
        /// <param name="userID">User ID</param>
        /// <returns>True or false</returns>
        public bool deleteUser(int userID)
        {
            int result = 0;
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[DeleteUser]";
                command.Parameters.Add(new SqlParameter("UserID", userID));
                SqlParameter returnValue = command.Parameters.Add("@ReturnVal", SqlDbType.Int);
                returnValue.Direction = ParameterDirection.ReturnValue;


                command.ExecuteNonQuery();
                result = (int)returnValue.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            // Only return code 1 counts as a deletion; everything else, 0 included, gives false.
            return result == 1;
        }

        /// <summary>
        /// Creates a user delivery address
        /// </summary>
        /// <param name="user">User delivery address object</param>
        /// <returns>True or false</returns>
        public int createUserDeliveryAddress(UserDeliveryAddress uda)
        {
            // Returns the procedure's raw return code instead of a bool, so its meaning is set by
            // CreateUserDeliveryAddress; a procedure that issues no RETURN value yields 0. A null
            // uda throws while the parameters are built, and the finally still closes the
            // connection.
            int result = 0;
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[CreateUserDeliveryAddress]";
                command.Parameters.Add(new SqlParameter("UserID", uda.UserID));
                command.Parameters.Add(new SqlParameter("DeliveryCompanyName", uda.DeliveryCompanyName));
                command.Parameters.Add(new SqlParameter("DeliveryContactPerson", uda.DeliveryContactPerson));
                command.Parameters.Add(new SqlParameter("DeliveryAddress", uda.DeliveryAddress));
                command.Parameters.Add(new SqlParameter("DeliveryAddress2", uda.DeliveryAddress2));
                command.Parameters.Add(new SqlParameter("DeliveryAddress3", uda.DeliveryAddress3));
                command.Parameters.Add(new SqlParameter("DeliveryCity", uda.DeliveryCity));
                command.Parameters.Add(new SqlParameter("DeliveryPostalCode", uda.DeliveryPostalCode));
                command.Parameters.Add(new SqlParameter("DeliveryCountry", uda.DeliveryCountry));
                command.Parameters.Add(new SqlParameter("DeliveryCountryID", uda.DeliveryCountryID));
                command.Parameters.Add(new SqlParameter("DeliveryPhoneNumber", uda.DeliveryPhoneNumber));
                command.Parameters.Add(new SqlParameter("DeliveryEmail", uda.DeliveryEmail));
                command.Parameters.Add(new SqlParameter("DeliveryInstructions", uda.DeliveryInstructions));
                command.Parameters.Add(new SqlParameter("isDefaultAddress", uda.isDefaultAddress));
                SqlParameter returnValue = command.Parameters.Add("@ReturnVal", SqlDbType.Int);
                returnValue.Direction = ParameterDirection.ReturnValue;


                command.ExecuteNonQuery();
                result = (int)returnValue.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return result;
        }

        /// <summary>
        /// Update a user delivery address
        /// </summary>
        /// <param name="user">User delivery address object</param>
        /// <returns>True or false</returns>
        public int updateUserDeliveryAddress(int usersDeliveryAddressID, UserDeliveryAddress uda)
        {
            int result = 0;
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[UpdateUserDeliveryAddress]";
                // The address is identified by usersDeliveryAddressID only; uda's own id and
                // UserID are not sent, so this call cannot move an address to another user.
                command.Parameters.Add(new SqlParameter("UsersDeliveryAddressID", usersDeliveryAddressID));
                command.Parameters.Add(new SqlParameter("DeliveryCompanyName", uda.DeliveryCompanyName));
                command.Parameters.Add(new SqlParameter("DeliveryContactPerson", uda.DeliveryContactPerson));
                command.Parameters.Add(new SqlParameter("DeliveryAddress", uda.DeliveryAddress));
                command.Parameters.Add(new SqlParameter("DeliveryAddress2", uda.DeliveryAddress2));
                command.Parameters.Add(new SqlParameter("DeliveryAddress3", uda.DeliveryAddress3));
                command.Parameters.Add(new SqlParameter("DeliveryCity", uda.DeliveryCity));
                command.Parameters.Add(new SqlParameter("DeliveryPostalCode", uda.DeliveryPostalCode));
                command.Parameters.Add(new SqlParameter("DeliveryCountry", uda.DeliveryCountry));
                command.Parameters.Add(new SqlParameter("DeliveryCountryID", uda.DeliveryCountryID));
                command.Parameters.Add(new SqlParameter("DeliveryPhoneNumber", uda.DeliveryPhoneNumber));
                command.Parameters.Add(new SqlParameter("DeliveryEmail", uda.DeliveryEmail));
                command.Parameters.Add(new SqlParameter("DeliveryInstructions", uda.DeliveryInstructions));
                command.Parameters.Add(new SqlParameter("isDefaultAddress", uda.isDefaultAddress));
                SqlParameter returnValue = command.Parameters.Add("@ReturnVal", SqlDbType.Int);
                returnValue.Direction = ParameterDirection.ReturnValue;


                command.ExecuteNonQuery();
                result = (int)returnValue.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return result;
        }

        /// <summary>
        /// Updates the user delivery address default status
        /// </summary>
        /// <param name="user">User delivery address object</param>
        /// <returns>True or false</returns>
        public int updateUserDeliveryAddressDefaultStatus(int usersDeliveryAddressID, bool isDefaultAddress)
        {
            // Only the single address's flag is sent; nothing in this method clears the flag on
            // other addresses, so any such rule belongs to the procedure. The raw return code is
            // passed back.
            int result = 0;
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[UpdateUserDeliveryAddressDefaultStatus]";
                command.Parameters.Add(new SqlParameter("UsersDeliveryAddressID", usersDeliveryAddressID));
                command.Parameters.Add(new SqlParameter("isDefaultAddress", isDefaultAddress));
                SqlParameter returnValue = command.Parameters.Add("@ReturnVal", SqlDbType.Int);
                returnValue.Direction = ParameterDirection.ReturnValue;


                command.ExecuteNonQuery();
                result = (int)returnValue.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return result;
        }

        /// <summary>
        /// Delete a user delivery address
        /// </summary>
        /// <param name="user">User delivery address object</param>
        /// <returns>True or false</returns>
        public int deleteUserDeliveryAddress(int usersDeliveryAddressID)
        {
            // Returns the raw return code of DeleteUserDeliveryAddress, like the other
            // delivery-address methods, rather than a bool.
            int result = 0;
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[DeleteUserDeliveryAddress]";
                command.Parameters.Add(new SqlParameter("UsersDeliveryAddressID", usersDeliveryAddressID));
                SqlParameter returnValue = command.Parameters.Add("@ReturnVal", SqlDbType.Int);
                returnValue.Direction = ParameterDirection.ReturnValue;


                command.ExecuteNonQuery();
                result = (int)returnValue.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return result;
        }

        /// <summary>
        /// Runs DeleteUserPersonalData for one user and reports success only for return code 1, the
        /// same convention as deleteUser.
        /// </summary>
        public bool deleteUserPersonalData(int userID)
        {
            int result = 0;
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[DeleteUserPersonalData]";
                command.Parameters.Add(new SqlParameter("UserID", userID));
                SqlParameter returnValue = command.Parameters.Add("@ReturnVal", SqlDbType.Int);
                returnValue.Direction = ParameterDirection.ReturnValue;


                command.ExecuteNonQuery();
                result = (int)returnValue.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return result == 1;
        }

        /// <summary>
        /// Get Role Code by username
        /// </summary>
        /// <param name="username">username</param>
        /// <returns></returns>
        public string GetRoleCode(string username)
        {
            // Returns an empty string, not null, when the username has no matching role.
            string roleCode = string.Empty;

            SqlConnection conn = OpenConnection();

            // Matches by username alone across all customers, skips deleted users, and keeps only
            // four fixed role codes. TOP 1 has no ORDER BY, so for a user holding several of those
            // roles the returned code depends on the server's row order.
            string strQuery = "SELECT TOP 1 Roles.Code FROM [Users] INNER JOIN [UsersInRoles] ON UsersInRoles.UserID = Users.UserID " +
                "INNER JOIN [Roles] ON UsersInRoles.RoleID = Roles.RoleID WHERE Users.Username = @Username AND Users.isDeleted = 0 AND Roles.Code IN ('EvraFen_SuperAdmin', " +
                "'EvraFen_Manager', 'EvraFen_Executive', 'Supplier_Admin')";

            try
            {
                using (SqlCommand cmdSQL = new SqlCommand(strQuery, conn))
                {
                    cmdSQL.Parameters.AddWithValue("@Username", username);
                    SqlDataReader roleResult = cmdSQL.ExecuteReader();
                    // At most one row can come back because of TOP 1, so the loop assigns once or
                    // not at all.
                    while (roleResult.Read())
                    {
                        roleCode = Convert.ToString(roleResult["Code"]);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return roleCode;
        }

        /// <summary>
        /// Check if the login details are correct and returns the UserID
        /// </summary>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        /// <param name="customerID">CustomerID</param>
        /// <returns>True or false</returns>
        public int loginUser(string username, string password, int? customerID, string RoleCode, string domain = null, bool login = false)
        {

            // Returns the matching user's id when the login succeeds and 0 otherwise.
            int userID = 0;

            SqlConnection conn = OpenConnection();
            DataSet ds = new DataSet();
            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[LoginUser]";
                command.Parameters.AddWithValue("Username", username);
                // CustomerID, RoleCode and Domain are optional filters, each sent only when
                // non-null.
                if (customerID != null)
                    command.Parameters.AddWithValue("CustomerID", customerID);

                if (RoleCode != null)
                    command.Parameters.AddWithValue("RoleCode", RoleCode.ToLower());
                if (domain != null)
                    command.Parameters.AddWithValue("Domain", domain);

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = command;
                da.TableMappings.Add("Table", "Users");
                // A second result set, if returned, is named AdminUsers, and
                // ProcessloginUserDataSet falls back to it when the first set is empty.
                da.TableMappings.Add("Table1", "AdminUsers");
                da.Fill(ds);

                // The procedure receives no password; verification happens in
                // ProcessloginUserDataSet against the stored hash and salt the procedure returns.
                userID = ProcessloginUserDataSet(ds, password, login);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return userID;
        }
        /// <summary>
        /// Picks the candidate login row from Users, or from AdminUsers when two tables came back
        /// and Users is empty, then either accepts it as is (Login true) or verifies the password.
        /// With several rows the last one wins, because each iteration overwrites the same response
        /// object.
        /// </summary>
        public int ProcessloginUserDataSet(DataSet ds, string password, bool Login)
        {
            int returnUserID = 0;

            LoginUserResponse user = new LoginUserResponse();

            // Two tables means the AdminUsers set is present; with one table only Users is
            // consulted.
            if (ds.Tables.Count == 2)
            {
                if (ds.Tables["Users"].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables["Users"].Rows)
                    {
                        user.UserID = (int)dr["UserID"];
                        user.Password = dr["Password"].ToString();
                        user.UserGuid = dr["UserGuid"].ToString();
                    }
                }
                else
                {
                    foreach (DataRow dr in ds.Tables["AdminUsers"].Rows)
                    {
                        user.UserID = (int)dr["UserID"];
                        user.Password = dr["Password"].ToString();
                        user.UserGuid = dr["UserGuid"].ToString();
                    }
                }
            }
            else
            {
                if (ds.Tables["Users"].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables["Users"].Rows)
                    {
                        user.UserID = (int)dr["UserID"];
                        user.Password = dr["Password"].ToString();
                        user.UserGuid = dr["UserGuid"].ToString();
                    }
                }
            }

            // With Login true no password is checked: any found row with a non-zero UserID is
            // returned as is.
            if (Login)
            {
                if (user.UserID != 0)
                {
                    returnUserID = user.UserID;
                }
            }
            else
            {
                // Rebuilds the stored form from the plain password followed by the row's UserGuid.
                // Example: password "pw1" with salt s is accepted only if the stored value equals
                // GetHash("pw1" + s); a change of case or a trailing space gives a different hash
                // and a result of 0.
                string hashedPassword = GetHash(password + user.UserGuid);

                if (user.Password == hashedPassword)
                {
                    returnUserID = user.UserID;
                }
            }

            return returnUserID;
        }
        /// <summary>
        /// Checks if a roles exists under a user 
        /// </summary>
        /// <param name="userID">userID</param>
        /// <param name="role">role</param>
        /// <returns>Bool value</returns>
        public bool checkRoleExist(int userID, string role)
        {
            bool result = false;
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[IsUserInRole]";
                command.Parameters.Add(new SqlParameter("UserID", userID));
                command.Parameters.Add(new SqlParameter("RoleCode", role));
                // ExecuteScalar gives null when no row comes back, and Convert.ToInt16(null)
                // returns 0, so that case is false; only exactly 1 counts as in role.
                int isInRole = Convert.ToInt16(command.ExecuteScalar());
                if (isInRole == 1) result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return result;
        }

        /// <summary>
        /// Regenerates the user password, saving the hash in the database and 
        /// returning the password
        /// </summary>
        /// <param name="username">Username</param>
        /// <param name="customerId">CustomerId</param>
        /// <returns>A User object with the username, name, email and password </returns>
        public User forgotPassword(string username, int customerID)
        {
            User user = new User();

            // Two independent GUIDs: one becomes the new salt and the other the new plain
            // password, so the generated password is a 36-character GUID string.
            string userGuid = Guid.NewGuid().ToString();
            string newPassword = Guid.NewGuid().ToString();
            string hashedPassword = GetHash(newPassword + userGuid);

            DataSet ds = new DataSet();
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[UpdateUserPassword]";
                command.Parameters.Add(new SqlParameter("hashedPassword", hashedPassword));
                command.Parameters.Add(new SqlParameter("customerID", customerID));
                command.Parameters.Add(new SqlParameter("username", username));
                command.Parameters.Add(new SqlParameter("userGuid", userGuid));
                SqlDataAdapter sda = new SqlDataAdapter(command);
                // The result set is copied into the DataSet, so it is still readable after the
                // connection is closed in the finally.
                sda.Fill(ds);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            // The user is filled only when exactly one row comes back and its first column is not
            // "1"; otherwise an empty User returns, so callers must test for missing fields rather
            // than expect an exception.
            if (ds.Tables[0].Rows.Count == 1)
            {
                if (ds.Tables[0].Rows[0][0].ToString() != "1")     // result
                {
                    user.Email = ds.Tables[0].Rows[0]["Email"].ToString();
                    user.Name = ds.Tables[0].Rows[0]["Name"].ToString();
                    user.LanguageCode = ds.Tables[0].Rows[0]["Code"].ToString();
                    // The new plain password is returned to the caller; the database keeps only
                    // its hash.
                    user.Password = newPassword;    // Non-hashed password
                }
            }
            return user;
        }

        /// <summary>
        /// Sets the given password for the user, saving the hash in the database
        /// </summary>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        /// <param name="CustomerName">CustomerName</param>
        /// <returns>A User object with the username, name, email and password </returns>
        public User ChangePassword(string username, string password, string CustomerName)
        {
            User user = new User();

            // A new salt is generated on every change, replacing the old UserGuid along with the
            // old hash.
            string userGuid = Guid.NewGuid().ToString();
            string hashedPassword = GetHash(password + userGuid);

            DataSet ds = new DataSet();
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[ChangeUserPassword]";
                command.Parameters.Add(new SqlParameter("hashedPassword", hashedPassword));
                command.Parameters.Add(new SqlParameter("username", username));
                // The account is identified by username and CustomerName, not by customer id as in
                // forgotPassword.
                command.Parameters.Add(new SqlParameter("CustomerName", CustomerName));
                command.Parameters.Add(new SqlParameter("userGuid", userGuid));
                SqlDataAdapter sda = new SqlDataAdapter(command);
                sda.Fill(ds);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            // Same rule as forgotPassword: exactly one row whose first column is not "1" fills the
            // returned user, and the plain password handed in is echoed back.
            if (ds.Tables[0].Rows.Count == 1)
            {
                if (ds.Tables[0].Rows[0][0].ToString() != "1")     // result
                {
                    user.Email = ds.Tables[0].Rows[0]["Email"].ToString();
                    user.Name = ds.Tables[0].Rows[0]["Name"].ToString();
                    user.LanguageCode = ds.Tables[0].Rows[0]["Code"].ToString();
                    user.Password = password;    // Non-hashed password
                }
            }
            return user;
        }

        /// <summary>
        /// Recovers password using the username, the encrypted original password, customerId
        /// and the new password, to an existing username.
        /// </summary>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        /// <param name="oldPassword">oldPassword</param>
        /// <param name="customerId">customerId</param>
        /// <returns>User with email, name and language code</returns>
        public User recoveryPassword(string username, string password, string oldPassword, int customerID)
        {
            // Changes the password only when oldPassword verifies against the current hash. The
            // returned User carries email, name and language code only if the update procedure
            // returned exactly one row; otherwise it is empty.
            User user = new User();
            string currentAccountPassword = "";
            string currentAccountGuid = "";
            string currentAccountOldPassword = "";
            string currentAccountID = "";
            DataSet ds = new DataSet();
            SqlConnection conn = OpenConnection();
            string query = "SELECT UserID, Password, UserGuid FROM [Users] WHERE Username = @Username AND CustomerID = @CustomerID";
            // customerID 0 switches to a search across customers limited to users holding one of
            // four fixed role codes; @CustomerID is still added, but that query does not reference
            // it.
            if (customerID == 0)
            {
                query = "SELECT UserID, Password, UserGuid FROM [Users] WHERE Username = @Username AND UserID IN " +
                    "(SELECT UsersInRoles.UserID FROM UsersInRoles INNER JOIN Roles ON UsersInRoles.RoleID = Roles.RoleID WHERE " +
                    "Roles.Code IN ('evrafen_superadmin', 'evrafen_manager', 'evrafen_executive', 'supplier_admin'))";
            }
            try
            {
                using (SqlCommand cmdSQL = new SqlCommand(query, conn))
                {
                    cmdSQL.Parameters.AddWithValue("@Username", username);
                    cmdSQL.Parameters.AddWithValue("@CustomerID", customerID);

                    SqlDataReader dr = cmdSQL.ExecuteReader();

                    // Every row with the username is checked against its own salt; if more than
                    // one verifies, the last one read is the account that gets updated.
                    while (dr.Read())
                    {

                        currentAccountPassword = Convert.ToString(dr["Password"]);
                        currentAccountGuid = Convert.ToString(dr["UserGuid"]);

                        // The old password is hashed with this row's salt, so the same old
                        // password can verify for one row and not for another.
                        if (currentAccountPassword == GetHash(oldPassword + currentAccountGuid))
                        {
                            currentAccountOldPassword = currentAccountPassword;
                            currentAccountID = Convert.ToString(dr["UserID"]);
                        }
                    }
                    // The reader is closed before the update, since the update command runs on the
                    // same connection.
                    dr.Close();
                }
                // An empty string means no row verified, so nothing is updated and the DataSet
                // stays without tables.
                if (currentAccountOldPassword != "")
                {
                    // As in ChangePassword, the update also replaces the salt.
                    string userGuid = Guid.NewGuid().ToString();
                    string hashedPassword = GetHash(password + userGuid);
                    try
                    {
                        SqlCommand command = conn.CreateCommand();
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "[dbo].[UpdateUserSetPassword]";
                        command.Parameters.Add(new SqlParameter("hashedPassword", hashedPassword));
                        // The user id goes out as the string read from the row, not as an int.
                        command.Parameters.Add(new SqlParameter("userID", currentAccountID));
                        command.Parameters.Add(new SqlParameter("userGuid", userGuid));
                        SqlDataAdapter sda = new SqlDataAdapter(command);
                        sda.Fill(ds);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    finally
                    {
                        CloseConnection(conn);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            // Tables.Count guards the path where no update ran, where reading Tables[0] would
            // throw.
            if (ds.Tables.Count > 0)
            {
                if (ds.Tables[0].Rows.Count == 1)
                {
                    user.Email = ds.Tables[0].Rows[0]["Email"].ToString();
                    user.Name = ds.Tables[0].Rows[0]["Name"].ToString();
                    user.LanguageCode = ds.Tables[0].Rows[0]["Code"].ToString();
                }
            }
            return user;
        }

        /// <summary>
        /// Returns the hash of a given input string, using sha1
        /// </summary>
        /// <param name="inputString">Input string</param>
        /// <returns>Hash</returns>
        public static string GetHash(string inputString)
        {
            // Produces a SHA-1 digest of the UTF-8 bytes and formats it as lowercase hex, two
            // characters per byte: 20 bytes give 40 characters, and a byte 0x0A becomes "0a".
            // Stored hashes and the length test in updatePasswords rely on this fixed 40-character
            // lowercase form.
            System.Security.Cryptography.HashAlgorithm algorithm = System.Security.Cryptography.SHA1.Create();
            // UTF-8 gives the same bytes for a password on any server culture, so non-ASCII
            // passwords hash the same everywhere.
            byte[] data = algorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(inputString));
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < data.Length; i++)
                sb.Append(data[i].ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        ///  Check the customer password
        /// </summary>
        /// <param name="password">Password</param>
        /// <param name="username">Username</param>
        /// <returns>Login Details</returns>
        public static string checkPassword(string password, string username)
        {
            string status = "";
            // The two lookaheads are tested together at one position, so a password without line
            // breaks passes when it is at least six characters long and contains a digit.
            // Examples: "abc123" passes, "abcdef" fails for lacking a digit, and "ab1" fails for
            // length.
            Regex passwordRegex = new Regex(@"(?=.{6,})(?=.*[0-9])");

            bool passwordCheck = passwordRegex.IsMatch(password);

            if (passwordCheck)
            {
                // The literal "OK!" is the success signal; any other return value is a message
                // meant for the user.
                status = "OK!";
            }
            else
            {
                if (!passwordCheck)
                {
                    status = "Password must meet the following requirements:\n";
                    status += "- Password is at least six (6) characters long;\n";
                    status += "- Password must contain at least one digit (0-9);\n";

                }
                // The closing line is appended to the requirement list, so a failing password
                // always gets both parts of the message.
                status += "\n\n Please change your password!";
            }

            return status;
        }
        /// <summary>
        /// Checks if the password has no duplicate or consecutive characters
        /// </summary>
        /// <param name="password">Password</param>
        /// <returns>Check results</returns>
        public static bool hasConsecutiveCharacters(string password)
        {
            // Detects runs of three identical characters, compared case-insensitively: "aAa" and
            // "x111y" return true, while "aab" and "abab" return false. Passwords shorter than
            // three characters never enter the loop and return false.
            bool hasConsecutives = false;

            // The bound Length - 2 keeps i + 2 inside the string; the loop continues after a hit,
            // but the result can only move from false to true.
            for (int i = 0; i < password.Length - 2; i++)
            {
                if (password.ToLower().Substring(i, 1) == password.ToLower().Substring(i + 1, 1) &&
                    password.ToLower().Substring(i, 1) == password.ToLower().Substring(i + 2, 1))
                {
                    hasConsecutives = true;
                }
            }

            return hasConsecutives;
        }

        /// <summary>
        /// Checks if the password contains part of the username
        /// </summary>
        /// <param name="password">Password</param>
        /// <param name="userName">Username</param>
        /// <returns></returns>
        public static bool doesContainUserName(string password, string userName)
        {
            bool containsUserName = false;

            if (userName.Length > 0 && userName.IndexOf(".") > 0)
            {
                string[] splitTokens = userName.Split(".".ToCharArray());

                for (int i = 0; i < splitTokens.Length; i++)
                {
                    if (password.ToLower().IndexOf(splitTokens[i].ToLower()) >= 0)
                    {
                        containsUserName = true;
                    }
                }

                string[] splitTokensEmail = userName.Split("@".ToCharArray());

                for (int i = 0; i < splitTokensEmail.Length; i++)
                {
                    if (password.ToLower().IndexOf(splitTokensEmail[i].ToLower()) >= 0)
                    {
                        containsUserName = true;
                    }
                }
            }
            return containsUserName;
        }

        /// <summary>
        /// Gets the users in a role.
        /// </summary>
        /// <param name="role">Role</param>
        /// <returns>List of users that are contained within the role</returns>
        public List<User> getUsersInRole(string roleName)
        {
            List<User> users = new List<User>();
            DataSet ds = new DataSet();
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[UsersInRoles_GetUsersInRole]";
                command.Parameters.Add(new SqlParameter("RoleName", roleName));

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = command;
                da.TableMappings.Add("Table", "Users");
                da.Fill(ds);

                // Uses the lighter ProcessDataSet mapping, so roles, tokens, addresses, the
                // username and the password are not filled.
                users = ProcessDataSet(ds);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return users;
        }

        /// <summary>
        /// Processes the dataset with Users to a list of User objects
        /// </summary>
        /// <param name="ds">dataset</param>
        /// <returns>List of User objects</returns>
        public List<User> ProcessDataSet(DataSet ds)
        {
            // Maps only contact, address and payment fields; UserID, CustomerID, LanguageID,
            // CurrencyID and FirstLogin are cast directly and must be non-null, while the three
            // nullable flags fall back to null.
            List<User> users = new List<User>();

            foreach (DataRow dr in ds.Tables["Users"].Rows)
            {
                User user = new Models.User()
                {
                    UserID = (int)dr["UserID"],
                    CustomerID = (int)dr["CustomerID"],
                    LanguageID = (int)dr["LanguageID"],
                    CurrencyID = (int)dr["CurrencyID"],
                    Name = dr["Name"].ToString(),
                    JobPosition = dr["JobPosition"].ToString(),
                    CompanyName = dr["CompanyName"].ToString(),
                    PhoneNumber = dr["PhoneNumber"].ToString(),
                    Email = dr["Email"].ToString(),
                    Address = dr["Address"].ToString(),
                    Address2 = dr["Address2"].ToString(),
                    Address3 = dr["Address3"].ToString(),
                    City = dr["City"].ToString(),
                    PostalCode = dr["PostalCode"].ToString(),
                    Country = dr["Country"].ToString(),
                    DeliveryAddress = dr["DeliveryAddress"].ToString(),
                    DeliveryAddress2 = dr["DeliveryAddress2"].ToString(),
                    DeliveryAddress3 = dr["DeliveryAddress3"].ToString(),
                    DeliveryCity = dr["DeliveryCity"].ToString(),
                    DeliveryPostalCode = dr["DeliveryPostalCode"].ToString(),
                    DeliveryCountry = dr["DeliveryCountry"].ToString(),
                    Department = dr["Department"].ToString(),
                    Comment = dr["Comment"].ToString(),
                    ImageName = dr["ImageName"].ToString(),
                    UserType = dr["UserType"].ToString(),
                    FirstLogin = (bool)dr["FirstLogin"],
                    VAT = dr["VAT"].ToString(),
                    PaymentByInvoice = dr["PaymentByInvoice"] == System.DBNull.Value ? (bool?)null : (bool)dr["PaymentByInvoice"],
                    PaymentByCard = dr["PaymentByCard"] == System.DBNull.Value ? (bool?)null : (bool)dr["PaymentByCard"],
                    isDeleted = dr["isDeleted"] == System.DBNull.Value ? (bool?)null : (bool)dr["isDeleted"]
                };

                users.Add(user);
            }

            return users;
        }

        /// <summary>
        /// Gets the user role by its id
        /// </summary>
        /// <param name="roleID">ID of the role to find</param>
        /// <returns>Role code</returns>
        public string getRoleCodeByRoleID(int roleID)
        {
            string roleCode = null;
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[GetRoleCodeByRoleID]";
                command.Parameters.Add(new SqlParameter("RoleID", roleID));
                // Variable-length output parameters need a size, here 256 characters; DBNull in
                // the output maps to a null role code.
                SqlParameter roleParam = command.Parameters.Add(new SqlParameter("RoleCode", SqlDbType.NVarChar, 256));
                roleParam.Direction = ParameterDirection.Output;


                command.ExecuteNonQuery();
                roleCode = Convert.IsDBNull(roleParam.Value) ? null : (string)roleParam.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return roleCode;
        }
        /// <summary>
        /// Updates the User Token and generate a new one
        /// </summary>
        /// <param name="ut">User Token</param>
        /// <returns>string token</returns>
        public string UpdateToken(userToken ut)
        {
            string token = "";
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[UpdateToken]";
                command.Parameters.Add(new SqlParameter("UserID", ut.UserID));
                command.Parameters.Add(new SqlParameter("CustomerID", ut.ParentCustomerID));
                // The time uses the invariant culture and a fixed pattern, so the same text goes
                // into the token and into TokenGeneratedTime on any server locale. The pattern
                // contains no '-', which VerifyToken relies on when it splits the decrypted token
                // on '-'.
                string generatedTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                // The token is the encrypted form of "<time>-<child customer id>", for example the
                // time text followed by "-57" for child customer 57; UserID and the parent
                // customer id travel as separate parameters.
                token = Security.EncryptForAngular(generatedTime + "-" + ut.ChildCustomerID.ToString());
                command.Parameters.Add(new SqlParameter("Token", token));
                // TokenExpiryInSeconds is read from app settings and sent as text; a missing
                // setting throws NullReferenceException at ToString.
                command.Parameters.Add(new SqlParameter("TokenExpiryInSeconds", ConfigurationManager.AppSettings["TokenExpiryInSeconds"].ToString()));
                command.Parameters.Add(new SqlParameter("TokenGeneratedTime", generatedTime));
                SqlParameter returnValue = command.Parameters.Add("@ReturnVal", SqlDbType.Int);
                returnValue.Direction = ParameterDirection.ReturnValue;

                command.ExecuteNonQuery();
                int result = (int)returnValue.Value;
                // A return code of 0 discards the generated token and returns an empty string; any
                // other code keeps it.
                if (result == 0)
                    token = "";
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return token;
        }
        /// <summary>
        /// Verifies the User Token
        /// </summary>
        /// <param name="ut">User Token</param>
        /// <returns>User Object</returns>
        public User VerifyToken(userToken ut)
        {
            User user = new User();
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[VerifyToken]";
                command.Parameters.Add(new SqlParameter("Token", ut.OldToken));
                command.Parameters.Add(new SqlParameter("TokenGeneratedTime", ut.TokenGeneratedTime));
                // A positive scalar is taken as the user id; zero, a negative value or null, which
                // Convert.ToInt32 turns into 0, leave the returned User at its defaults.
                int returnResult = Convert.ToInt32(command.ExecuteScalar());
                if (returnResult > 0)
                {
                    string decryptedResult = Security.DecryptForAngular(ut.OldToken);
                    user.UserID = returnResult;
                    // Decrypts the caller's token and takes the text after the first '-' as the
                    // customer id: for "<time>-57" that is 57. The customer id comes from the
                    // token text, not from the database.
                    user.CustomerID = Convert.ToInt32(decryptedResult.Split('-')[1]);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return user;
        }

        /// <summary>
        /// Get a user after the token has been verified
        /// </summary>
        /// <param name="ParentWebshopUserID">ParentWebshopUserID</param>
        /// <param name="ChildCustomerID">ChildCustomerID</param>
        /// <returns>User object</returns>
        public User getUserAfterTokenVerified(int ParentWebshopUserID, int ChildCustomerID, bool returnAllDeliveryAddresses, int? distributorUserID = null)
        {
            User user = null;
            List<User> users = new List<User>();
            DataSet ds = new DataSet();
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[GetUserAfterToken]";
                command.Parameters.Add(new SqlParameter("ParentWebshopUserID", ParentWebshopUserID));
                command.Parameters.Add(new SqlParameter("ChildCustomerID", ChildCustomerID));
                if (distributorUserID != null)
                    command.Parameters.Add(new SqlParameter("DistributorUserID", distributorUserID));

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = command;
                da.TableMappings.Add("Table", "Users");
                da.TableMappings.Add("Table1", "Roles");
                da.TableMappings.Add("Table2", "Tokens");
                da.TableMappings.Add("Table3", "AdditionalDeliveryAddresses");
                da.TableMappings.Add("Table4", "ProductRoles");
                da.Fill(ds);

                // Same five result sets and detail processing as getUser; only the procedure and
                // its identifying parameters differ.
                users = ProcessUsersDataSet(ds, false, returnAllDeliveryAddresses);

                if (users.Count > 0)
                {
                    user = users.First();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return user;
        }
        /// <summary>
        /// Get a user rewads 
        /// </summary>
        /// <param name="userID">UserID</param>
        /// <returns>User rewards object</returns>
        public GetUserRewards GetChildRewardDetails(int userID, int? CampaignId, string TemplateName)
        {
            GetUserRewards model = new GetUserRewards();
            DataTable dt = new DataTable();
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetUserRewardDetails]";
                cmd.Parameters.Add(new SqlParameter("UserID", userID));
                // The CampaignId argument is sent as the RewardId parameter.
                cmd.Parameters.Add(new SqlParameter("RewardId", CampaignId));
                cmd.Parameters.Add(new SqlParameter("TemplateName", TemplateName));
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }

                // Only the first row is read; BalancePoints falls back to 0 on DBNull, and with no
                // rows the model keeps its defaults.
                if (dt.Rows.Count > 0)
                {
                    model.Name = dt.Rows[0]["NAME"].ToString();
                    model.CampaignName = dt.Rows[0]["CampaignName"].ToString();
                    model.BalanceRewards = dt.Rows[0]["BalancePoints"] != DBNull.Value ? Convert.ToDecimal(dt.Rows[0]["BalancePoints"]) : 0;
                    model.CompanyName=dt.Rows[0]["CompanyName"].ToString();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return model;
        }
        /// <summary>
        /// Password Reset By Admin
        /// </summary>
        /// <returns>True if the password was updated</returns>
        public async Task<bool> PasswordUpdateByAdmin(string Password,int? UserId, int AdminId)
        {
            SqlConnection conn = OpenConnection();
            bool Result = false;

            try
            {
                // A new salt for every reset, with the hash formed as GetHash(Password + salt)
                // like every other write path, so loginUser verifies the new password the usual
                // way.
                string guid = Guid.NewGuid().ToString();
                string hashedPassword = GetHash(Password + guid);
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[UpdatePasswordByAdmin]";
                command.Parameters.Add(new SqlParameter("UserId", UserId));
                command.Parameters.Add(new SqlParameter("AdminId", AdminId));
                command.Parameters.Add(new SqlParameter("Password", hashedPassword));
                command.Parameters.Add(new SqlParameter("UserGuid", guid));

                // Only the execution is awaited; the connection was opened synchronously. A null
                // scalar converts to 0 and gives false, and any positive result gives true.
                Result = (Convert.ToInt32(await command.ExecuteScalarAsync()) > 0);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return Result;
        }

        /// <summary>
        /// Returns the raw table from GetKYCStatus without mapping, so callers read its columns by
        /// name.
        /// </summary>
        public DataTable GetKYCStatus(int UserId)
        {
            SqlConnection conn = OpenConnection();
            DataTable dt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetKYCStatus]";
                cmd.Parameters.Add(new SqlParameter("UserId", UserId));

                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return dt;
        }

        /// <summary>
        /// Create a user Greetings
        /// </summary>
        /// <param name="user">User object</param>
        public int? createUserGreetings(User user)
        {
            // Returns null for a null user or when the UserGreetingID output comes back as DBNull.
            if (user == null) return null;

            int? UserGreetingID = null;

            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[CreateUserGreetings]";
                command.Parameters.Add(new SqlParameter("FirstName", user.FirstName));
                command.Parameters.Add(new SqlParameter("LastName", user.LastName));
                command.Parameters.Add(new SqlParameter("Name", user.Name));
                command.Parameters.Add(new SqlParameter("Email", Utils.EmptyString2DBNull(user.Email)));
                command.Parameters.Add(new SqlParameter("Username", user.UserName));
                command.Parameters.Add(new SqlParameter("PhoneNumber", user.PhoneNumber));
                command.Parameters.Add(new SqlParameter("RewardPoints", user.RewardPoints));
                command.Parameters.Add(new SqlParameter("CompanyName", user.CompanyName));
                command.Parameters.Add(new SqlParameter("UserDOB", user.UserDOB));
                command.Parameters.Add(new SqlParameter("UserAnniversaryDate", user.UserAnniversaryDate));
                command.Parameters.Add(new SqlParameter("UserCompanyCreationDate", user.UserCompanyCreationDate));
                command.Parameters.Add(new SqlParameter("UserCompanyJoiningDate", user.UserCompanyJoiningDate));
                command.Parameters.Add(new SqlParameter("UserGreetingType", user.UserGreetingType));
                command.Parameters.Add(new SqlParameter("CustomerID", user.CustomerID));
                command.Parameters.Add(new SqlParameter("CampaignId", user.CampaignId));
                command.Parameters.Add(new SqlParameter("UserMailCCList", user.UserMailCCList));
                SqlParameter UserGreetingIDParam = command.Parameters.Add(new SqlParameter("UserGreetingID", SqlDbType.Int));
                UserGreetingIDParam.Direction = ParameterDirection.Output;
                command.ExecuteNonQuery();
                UserGreetingID = Convert.IsDBNull(UserGreetingIDParam.Value) ? (int?)null : (int)UserGreetingIDParam.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return UserGreetingID;
        }

        /// <summary>
        /// Check if the username customer pair is unique among the greetings
        /// </summary>
        /// <param name="username">Username</param>
        /// <param name="customerID">CustomerID</param>
        /// <returns>True or false</returns>
        public bool isUsernameCustomerPair(string username, int? customerID)
        {
            // Looks in UserGreetings, not Users, and has no deleted filter; true when no greeting
            // row uses the username for this customer.
            bool isUnique = true;
            SqlConnection conn = OpenConnection();

            try
            {
                using (SqlCommand cmdSQL = new SqlCommand("SELECT UserGreetingID FROM [UserGreetings] WHERE Username = @userName AND CustomerID = @customerID", conn))
                {
                    cmdSQL.Parameters.AddWithValue("@userName", username);
                    cmdSQL.Parameters.AddWithValue("@customerID", customerID);
                    SqlDataReader dr = cmdSQL.ExecuteReader();
                    if (dr.HasRows)
                    {
                        isUnique = false;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return isUnique;
        }

        /// <summary>
        /// Takes no parameters and returns the first result set of GetGreetingUserList unmapped.
        /// </summary>
        public DataTable GetGreetingUserList()
        {
            SqlConnection conn = OpenConnection();
            DataTable dt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetGreetingUserList]";

                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return dt;
        }

        /// <summary>
        /// Recipient login by email or mobile
        /// </summary>
        /// <param name="Email"></param>
        /// <returns></returns>
        public DataTable Recipientlogin(string Email, string mobile)
        {
            DataTable dt = new DataTable();
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[RecipientEmaillogin]";
                // Both email and mobile are passed; which one the procedure matches on is decided
                // there, and the raw table is returned.
                cmd.Parameters.Add(new SqlParameter("Email", Email));
                cmd.Parameters.Add(new SqlParameter("mobile", mobile));
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return dt;
        }

        public Boolean UpdateRecipientEmailOTP(string Mobile, string Email, int OTP, int UserId)
        {
            Boolean updated = false;
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[OTPFullFillmentUpdate]";
                cmd.Parameters.Add(new SqlParameter("Mobile", Mobile));
                cmd.Parameters.Add(new SqlParameter("Email", Email));
                cmd.Parameters.Add(new SqlParameter("OTP", OTP));
                cmd.Parameters.Add(new SqlParameter("UserId", UserId));
                // ExecuteNonQuery reports rows affected as counted by the server; if the procedure
                // turns row counting off it returns -1, which reads as false here.
                updated = cmd.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return updated;
        }


        /// <summary>
        /// Validates the fulfillment OTP
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="OTP"></param>
        /// <returns></returns>
        public Boolean ValidateOTPFullFillment(int UserID, int OTP)
        {
            Boolean isValid = false;
            int result;
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[ValidateOTPFullFillment]";
                cmd.Parameters.Add(new SqlParameter("OTP", OTP));
                cmd.Parameters.Add(new SqlParameter("UserID", UserID));
                // A null scalar means no row came back and counts as invalid; any positive value
                // counts as valid.
                object resultTemp = cmd.ExecuteScalar();
                if (resultTemp == null)
                    result = 0;
                else
                    result = Convert.ToInt16(resultTemp);

                isValid = result > 0;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return isValid;
        }
        /// <summary>
        /// Recipient login by mobile
        /// </summary>
        /// <param name="Mobile"></param>
        /// <returns></returns>
        public DataTable RecipientMobilelogin(string Mobile)
        {
            DataTable dt = new DataTable();
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[RecipientMobilelogin]";
                // Returns the raw table for the mobile number, unmapped, like Recipientlogin.
                cmd.Parameters.Add(new SqlParameter("Mobile", Mobile));
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return dt;
        }

        /// <summary>
        /// Updates the recipient mobile login OTP
        /// </summary>
        /// <param name="Mobile"></param>
        /// <param name="OTP"></param>
        /// <param name="UserId"></param>
        /// <returns></returns>
        public Boolean UpdateRecipientMobileLoginOTP(string Mobile, int OTP, int UserId)
        {
            Boolean updated = false;
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[UpdateRecipientMobileLoginOTP]";
                cmd.Parameters.Add(new SqlParameter("Mobile", Mobile));
                cmd.Parameters.Add(new SqlParameter("OTP", OTP));
                cmd.Parameters.Add(new SqlParameter("UserId", UserId));
                // Same rows-affected rule as UpdateRecipientEmailOTP: only a positive count gives
                // true.
                updated = cmd.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return updated;
        }


        /// <summary>
        /// Recipient mobile OTP validation
        /// </summary>
        /// <param name="Mobile"></param>
        /// <param name="OTP"></param>
        /// <param name="UserId"></param>
        /// <returns></returns>
        public Boolean RecipientValidateMobileOTP(string Mobile, int OTP, int UserId)
        {
            Boolean isValid = false;
            int result;
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[RecipientValidateMobileOTP]";
                cmd.Parameters.Add(new SqlParameter("Mobile", Mobile));
                cmd.Parameters.Add(new SqlParameter("OTP", OTP));
                cmd.Parameters.Add(new SqlParameter("UserId", UserId));
                // Same scalar rule as ValidateOTPFullFillment, with the mobile number as an extra
                // match value.
                object resultTemp = cmd.ExecuteScalar();
                if (resultTemp == null)
                    result = 0;
                else
                    result = Convert.ToInt16(resultTemp);

                isValid = result > 0;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return isValid;
        }
        /// <summary>
        /// Email Tracking details
        /// </summary>
        /// <param name="Email"></param>
        /// <param name="PageNumber"></param>
        /// <param name="Pagesize"></param>
        /// <returns></returns>
        public DataTable EmailTrackingDetails(string Email, int PageNumber, int Pagesize)
        {
           
            SqlConnection conn = OpenConnection();
            DataTable dt = new DataTable();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[EmailTrackingDetails]";
                cmd.Parameters.Add(new SqlParameter("Email", Email));
                // Paging values go through as given, so their base and limits are set by the
                // procedure.
                cmd.Parameters.Add(new SqlParameter("PageNumber", PageNumber));
                cmd.Parameters.Add(new SqlParameter("Pagesize", Pagesize));
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
                


            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return dt;
        }
        /// <summary>
        /// Email Tracking
        /// </summary>
        /// <param name="ObjEmailTracking"></param>
        /// <returns></returns>
        public DataTable GetEmailID(EmailTrackingReq ObjEmailTracking)
        {
            SqlConnection conn = OpenConnection();

            DataTable dt = new DataTable();
            
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetEmailID]";
                // All four values come from the request object, so a null request throws before
                // any command runs; the finally still closes the connection.
                cmd.Parameters.Add(new SqlParameter("UserID", ObjEmailTracking.UserID));
                cmd.Parameters.Add(new SqlParameter("UserRole", ObjEmailTracking.UserRole));
                cmd.Parameters.Add(new SqlParameter("pageSize", ObjEmailTracking.pageSize));
                cmd.Parameters.Add(new SqlParameter("pageNumber", ObjEmailTracking.pageNumber));
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);


            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return dt;
        }

        /// <summary>
        /// Update Send status
        /// </summary>
        /// <param name="EmailID"></param>
        /// <returns></returns>
        public string EmailUpdate(int EmailID, string Rolename)
        {
            SqlConnection conn = OpenConnection();
            string result = string.Empty;
            DataTable dt= new DataTable();
            
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[EmailUpdate]";
                cmd.Parameters.Add(new SqlParameter("EmailID", EmailID));
                cmd.Parameters.Add(new SqlParameter("Rolename", Rolename));
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
                // Success is judged by whether the procedure returned any row, not by rows
                // affected; these two fixed strings are the only results when nothing throws.
                if(dt.Rows.Count>0)
                {
                    result = "Updated Successfully";
                }
                else
                {
                    result = "Update Failed";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return result;
        }

        /// <summary>
        /// Runs the procedure with no parameters; Fill into a DataTable keeps only the first result
        /// set.
        /// </summary>
        public DataTable BulkEmailForNonActive()
        {
            SqlConnection conn = OpenConnection();
            DataTable dt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[BulkEmailForNonActive]";
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
               
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return dt;
        }

        /// <summary>
        /// Runs UpdateOrderStatus with no parameters and returns its first result set; any further
        /// result sets are not kept.
        /// </summary>
        public DataTable UpdateOrderStatus()
        {
            SqlConnection conn = OpenConnection();
            DataTable dt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[UpdateOrderStatus]";
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return dt;
        }

        /// <summary>
        /// Unlike the two methods above, fills a DataSet, so every result set the procedure returns
        /// is kept under the default names Table, Table1 and so on.
        /// </summary>
        public DataSet BulkEMailOrderStatus()
        {
            SqlConnection conn = OpenConnection();
            DataSet ds = new DataSet();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[BulkEMailOrderStatus]";
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return ds;
        }

        /// <summary>
        /// Returns true when the UserCounts output is positive; DBNull and 0 both give false.
        /// </summary>
        public bool CustomerPlanValidation(int? CustomerID, string CreationTypeCategory)
        {
            SqlConnection conn = OpenConnection();
            bool Result;
            DataTable dt = new DataTable();
            int? userCounts = null;
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[CustomerPlanValidation]";
                cmd.Parameters.Add(new SqlParameter("CustomerID", CustomerID));
                cmd.Parameters.Add(new SqlParameter("CreationTypeCategory", CreationTypeCategory));
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;

                SqlParameter UserCountsparam = cmd.Parameters.Add(new SqlParameter("UserCounts", SqlDbType.Int));
                UserCountsparam.Direction = ParameterDirection.Output;

                // ExecuteNonQuery is enough because only the output parameter is read, and its
                // value is available once the call returns.
                cmd.ExecuteNonQuery();

                userCounts = Convert.IsDBNull(UserCountsparam.Value) ? (int?)null : (int)UserCountsparam.Value;


                int count = userCounts ?? 0;
                if (count > 0)
                {
                    Result = true;
                } else
                {
                    Result = false;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }
            return Result;
        }
    }
}
