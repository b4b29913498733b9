/*
 * Reads, creates, updates and deletes a user's product folders through stored procedures on the
 * connection that BaseClass.OpenConnection() opens. The two reading methods fill a DataSet whose
 * first result set is mapped to "Folders" and whose second is mapped to "FolderProducts".
 * ProcessFoldersDataSet then joins the two into Folder objects, and ProcessProductDataRows builds
 * each product and its image URL. The writing methods report back through an output parameter or
 * the procedure's return value. No state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using Models;

namespace DataLayer
{
    /// <summary>
    /// Data access for a user's product folders and the products kept in them. Every method opens
    /// its own connection and closes it in finally.
    /// </summary>
    public class Folders : BaseClass
    {
        public Folders()
        {

        }

        /// <summary>
        /// The user's folders (isDeleted equal to deleted), each with its products named in the
        /// given language. A null currencyID or customerID, or an empty foldersType, filters nothing.
        /// </summary>
        public List<Folder> getFolders(string languageCode, int userID, bool deleted, int? currencyID, int? customerID, string foldersType)
        {
            // This list is returned only on success; any exception is rethrown after the
            // connection is closed.
            List<Folder> folders = new List<Folder>();
            DataSet ds = new DataSet();

            // The connection is opened before the try, so a failure to open throws straight to the
            // caller without reaching the finally.
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetFolders]";
                cmd.Parameters.Add(new SqlParameter("LanguageCode", languageCode));
                cmd.Parameters.Add(new SqlParameter("UserID", userID));
                // The bool is sent as 1 or 0.
                cmd.Parameters.Add(new SqlParameter("Deleted", deleted ? 1 : 0));
                // A null ID leaves the parameter out entirely rather than sending NULL, so the
                // procedure receives no CurrencyID argument at all.
                if (currencyID != null) cmd.Parameters.Add(new SqlParameter("CurrencyID", currencyID));
                if (customerID != null) cmd.Parameters.Add(new SqlParameter("CustomerID", customerID));
                // Unlike the optional IDs, FoldersType is always sent, with an empty string passed
                // through Utils.EmptyString2DBNull.
                cmd.Parameters.Add(new SqlParameter("FoldersType", Utils.EmptyString2DBNull(foldersType)));
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = cmd;
                // SqlDataAdapter names its result sets "Table", "Table1" and so on. These mappings
                // rename them to the table names that ProcessFoldersDataSet looks up, so the
                // procedure must return folders first and products second.
                adapter.TableMappings.Add("Table", "Folders");
                adapter.TableMappings.Add("Table1", "FolderProducts");
                // Fill leaves an already open connection open, so closing it stays the job of the
                // finally block.
                adapter.Fill(ds);
                folders = ProcessFoldersDataSet(ds);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }

            return folders;
        }

        /// <summary>
        /// One folder with one page of its products; null when no folder matches.
        /// </summary>
        public Folder getFolder(int folderID, int pageSize, int pageIndex, string languageCode, int? currencyID, int? customerID, string foldersType,
            bool filterBatchProducts, int? sortBy, int? colorID)
        {
            // Stays null when the procedure returns no folder rows.
            Folder folder = null;
            DataSet ds = new DataSet();

            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetFolder]";
                cmd.Parameters.Add(new SqlParameter("FolderID", folderID));
                // PageSize and PageIndex are passed on as given; no paging is applied in this
                // method.
                cmd.Parameters.Add(new SqlParameter("PageSize", pageSize));
                cmd.Parameters.Add(new SqlParameter("PageIndex", pageIndex));
                cmd.Parameters.Add(new SqlParameter("LanguageCode", languageCode));
                if (currencyID != null) cmd.Parameters.Add(new SqlParameter("CurrencyID", currencyID));
                if (customerID != null) cmd.Parameters.Add(new SqlParameter("CustomerID", customerID));
                cmd.Parameters.Add(new SqlParameter("FoldersType", Utils.EmptyString2DBNull(foldersType)));
                // The bool is sent as 1 or 0.
                cmd.Parameters.Add(new SqlParameter("FilterBatchProducts", filterBatchProducts ? 1 : 0));
                if (sortBy != null) cmd.Parameters.Add(new SqlParameter("SortBy", sortBy));
                if (colorID != null) cmd.Parameters.Add(new SqlParameter("ColorID", colorID));
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = cmd;
                // These are the same mappings getFolders uses, which lets both methods share
                // ProcessFoldersDataSet.
                adapter.TableMappings.Add("Table", "Folders");
                adapter.TableMappings.Add("Table1", "FolderProducts");
                adapter.Fill(ds);
                List<Folder> folders = ProcessFoldersDataSet(ds);
                // Only the first folder is taken; any further folder rows are ignored.
                if (folders.Count > 0)
                {
                    folder = folders[0];
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }

            return folder;
        }

        /// <summary>
        /// Returns the FolderID that the procedure writes to its output parameter. It returns null
        /// for a null folder or when the output is left NULL.
        /// </summary>
        public int? createFolder(Folder folder)
        {
            // A null folder never reaches the database.
            if (folder == null)
            {
                return null;
            }

            int? folderID = null;
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[CreateFolder]";
                // An empty Name is sent as DBNull.
                cmd.Parameters.Add(new SqlParameter("Name", Utils.EmptyString2DBNull(folder.Name)));
                cmd.Parameters.Add(new SqlParameter("UserID", folder.UserID));
                if (folder.CustomerID != null) cmd.Parameters.Add(new SqlParameter("CustomerID", folder.CustomerID));
                cmd.Parameters.Add(new SqlParameter("FoldersType", Utils.EmptyString2DBNull(folder.FoldersType)));

                //to get the new FolderID
                SqlParameter paramFolderID = cmd.Parameters.Add(new SqlParameter("FolderID", SqlDbType.Int));
                // The output value is readable only after ExecuteNonQuery has run.
                paramFolderID.Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();
                // The DBNull check has to come first, because casting DBNull to int? would throw
                // InvalidCastException.
                folderID = Convert.IsDBNull(paramFolderID.Value) ? null : (int?)paramFolderID.Value;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }

            return folderID;
        }

        /// <summary>
        /// Sets the folder's Name, CustomerID and FoldersType; a null value keeps the stored one.
        /// False when no such folder exists.
        /// </summary>
        public bool updateFolder(Folder folder, int folderID)
        {
            // A null folder also gives false, so callers cannot tell it apart from a missing
            // folder.
            if (folder == null)
            {
                return false;
            }

            int returnvalue = 0;
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[UpdateFolder]";
                cmd.Parameters.Add(new SqlParameter("FolderID", folderID));
                cmd.Parameters.Add(new SqlParameter("Name", Utils.EmptyString2DBNull(folder.Name)));
                if (folder.CustomerID != null) cmd.Parameters.Add(new SqlParameter("CustomerID", folder.CustomerID));
                cmd.Parameters.Add(new SqlParameter("FoldersType", Utils.EmptyString2DBNull(folder.FoldersType)));
                // The parameter name is arbitrary; the ReturnValue direction is what picks up the
                // procedure's RETURN value.
                SqlParameter paramResult = cmd.Parameters.Add("@ReturnVal", SqlDbType.Int);
                paramResult.Direction = ParameterDirection.ReturnValue;

                cmd.ExecuteNonQuery();

                // SQL Server always sets a return value, 0 when the procedure has no RETURN, so
                // this unboxing cast does not meet DBNull.
                returnvalue = (int)paramResult.Value;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }

            // Only a return value of exactly 1 means success; 0, -1 or any other value gives
            // false.
            return returnvalue == 1;
        }

        /// <summary>
        /// Adds the products to the folder; products already in it stay once. False when no such
        /// folder exists.
        /// </summary>
        public bool updateFoldersProducts(int folderID, List<ProductPreview> products)
        {
            // Only null is rejected here; an empty list still calls the procedure with an empty
            // table.
            if (products == null)
            {
                return false;
            }

            int returnvalue = 0;
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[UpdateFoldersProducts]";
                cmd.Parameters.Add(new SqlParameter("FolderID", folderID));
                //Add table-valued parameter
                DataTable tvpp = new DataTable("Products");
                // The column has no type, so it holds strings. A structured parameter built from a
                // DataTable matches columns by position, so this single column must line up with
                // the table type's first column.
                tvpp.Columns.Add("ProductID");
                foreach (ProductPreview product in products)
                {
                    // Only ProductID is sent from each preview, and duplicates in the list are
                    // sent as they are.
                    tvpp.Rows.Add(product.ProductID);
                }
                SqlParameter tvp_pparam = cmd.Parameters.AddWithValue("ProductsTableParameter", tvpp);
                // Structured makes SqlClient send the DataTable as a table-valued parameter.
                tvp_pparam.SqlDbType = SqlDbType.Structured;
                SqlParameter paramResult = cmd.Parameters.Add("@ReturnVal", SqlDbType.Int);
                paramResult.Direction = ParameterDirection.ReturnValue;

                cmd.ExecuteNonQuery();

                returnvalue = (int)paramResult.Value;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }

            return returnvalue == 1;
        }

        /// <summary>
        /// Returns the procedure's Result text, or null if it set none. On any exception it returns
        /// the exception message instead of throwing.
        /// </summary>
        public string deleteFolder(int folderID)
        {
            string resultMessage = "";
            // The open happens outside the try, so a connection failure throws instead of being
            // turned into a message.
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[DeleteFolder]";
                cmd.Parameters.Add(new SqlParameter("FolderID", folderID));
                // Variable-length output parameters need an explicit Size, here 200 characters.
                SqlParameter paramResult = cmd.Parameters.Add(new SqlParameter("Result", SqlDbType.NVarChar, 200));
                paramResult.Direction = ParameterDirection.Output;

                cmd.ExecuteNonQuery();

                resultMessage = Convert.IsDBNull(paramResult.Value) ? null : (string)paramResult.Value;
            }
            catch (Exception e)
            {
                // The exception text is returned through the same string as the procedure's
                // result, so callers see both kinds of message the same way.
                resultMessage = e.Message;
            }
            finally
            {
                CloseConnection(conn);
            }

            return resultMessage;
        }

        /// <summary>
        /// Folders from the Folders table, each with its rows of the FolderProducts table, in the
        /// order the procedure returned them.
        /// </summary>
        public List<Folder> ProcessFoldersDataSet(DataSet ds)
        {
            List<Folder> folders = new List<Folder>();
            // Both tables must exist in the DataSet, even when they are empty, or the lookups here
            // and in the filter below fail on a null table.
            foreach (DataRow row in ds.Tables["Folders"].Rows)
            {
                // Each folder's products are found with a DataTable.Select filter such as
                // "FolderID = 12" for folder 12, which searches the whole FolderProducts table
                // once per folder. Product rows whose FolderID matches no folder row are dropped.
                folders.Add(new Folder
                {
                    FolderID = (int)row["FolderID"],
                    Name = row["Name"] == DBNull.Value ? null : row["Name"].ToString(),
                    UserID = (int)row["UserID"],
                    CustomerID = row["CustomerID"] == DBNull.Value ? (int?)null : (int)row["CustomerID"],
                    FoldersType = row["FoldersType"] == DBNull.Value ? null : row["FoldersType"].ToString(),
                    ProductsPreview = ProcessProductDataRows(ds.Tables["FolderProducts"].Select(string.Format("FolderID = {0}", (int)row["FolderID"])))
                });
            }
            return folders;
        }

        /// <summary>
        /// Rows need ProductID, ProductIdManual, ProductName, ImageName and SupplierID columns.
        /// With FilesURL40 set to U, supplier 7, manual ID "AB1" and image "x.jpg", ImageURL
        /// becomes U/ProductImages/7/AB1/x.jpg. A NULL ImageName leaves both ImageName and ImageURL
        /// null, while a NULL ProductIdManual becomes an empty string.
        /// </summary>
        public List<ProductPreview> ProcessProductDataRows(IEnumerable<DataRow> rows)
        {
            List<ProductPreview> products = new List<ProductPreview>();
            foreach (DataRow item in rows)
            {
                products.Add(new ProductPreview
                {
                    ProductID = (int)item["ProductID"],
                    ProductIdManual = item["ProductIdManual"].ToString(),
                    Name = item["ProductName"] == DBNull.Value ? null : item["ProductName"].ToString(),
                    ImageName = item["ImageName"] == DBNull.Value ? null : item["ImageName"].ToString(),
                    ImageURL = item["ImageName"] == DBNull.Value ? null : ConfigurationManager.AppSettings["FilesURL40"] + "/ProductImages/" + item["SupplierID"].ToString() + "/" + item["ProductIdManual"].ToString() + "/" + item["ImageName"].ToString()
                });
            }
            return products;
        }
    }
}
