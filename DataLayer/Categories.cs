/*
 * Reads and writes product categories, plus a set of voucher, brand, order and gifting records,
 * through SQL Server stored procedures. Every method that reaches the database opens a connection
 * with OpenConnection, runs one stored procedure and closes the connection with CloseConnection in
 * a finally block. All of them except deleteCategory pass exceptions on to the caller. The
 * category readers fill a DataSet whose result sets are renamed by table mappings, then hand it to
 * the Process methods. Those methods walk the Categories table recursively by parent ID to build a
 * Category tree with product counts, translations and webshop links. Writers pack a category and
 * its translations into table-valued parameters and read back an output or return value, and the
 * comparison pair fills a CategoriesCompare in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Configuration;
using Models;

namespace DataLayer
{
    /// <summary>
    /// Data-access class for categories built on BaseClass, which supplies OpenConnection and
    /// CloseConnection. No method here shares state through fields: each public method builds its
    /// own command, DataSet or DataTable and returns a new result. The Process methods take an
    /// already filled DataSet, so they can be called without a connection, and they rely on the
    /// table names that the readers' mappings give.
    /// </summary>
    public class Categories : BaseClass
    {
        public Categories()
        {

        }

        /// <summary>
        /// Returns the root level of the category tree from GetCategories, with subcategories
        /// nested below each root by ProcessCategoriesDataSet. The flags and nullable IDs become
        /// procedure parameters. noEmptyCategories is not sent to the database; it is applied
        /// afterwards in memory and drops any category whose computed ProductsCount is zero. The
        /// language code "all" means no LanguageCode parameter is sent.
        /// </summary>
        public List<Category> getCategories(string languageCode, bool translations, bool deleted, int? customerID, bool customerCreatedCategories,
            int? existsOnWebshopCustomerID, int? childCustomerID, int? supplierID, bool productsWithoutWebshop, int? productsWithoutWebshopCustomerID, bool filterBatchProducts, bool noEmptyCategories)
        {
            List<Category> categories = new List<Category>();
            DataSet ds = new DataSet();

            SqlConnection conn = OpenConnection();
            try
            {
                //Populate new DataSet with all data
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetCategories]";
                // Boolean flags travel as the integers 1 or 0 rather than as bit values, and they
                // are always sent, unlike the nullable IDs below.
                cmd.Parameters.Add(new SqlParameter("Deleted", deleted ? 1 : 0));
                // "all" is a sentinel that leaves LanguageCode off the command entirely. Any other
                // value, including null, is sent as given.
                if (languageCode != "all") cmd.Parameters.Add(new SqlParameter("LanguageCode", languageCode));
                // Each nullable ID is added only when it has a value, so the procedure never
                // receives an explicit NULL for these filters.
                if (customerID != null) cmd.Parameters.Add(new SqlParameter("CustomerID", customerID));
                cmd.Parameters.Add(new SqlParameter("customerCreatedCategories", customerCreatedCategories ? 1 : 0));
                if (existsOnWebshopCustomerID != null) cmd.Parameters.Add(new SqlParameter("ExistsOnWebshopCustomerID", existsOnWebshopCustomerID));
                if (childCustomerID != null) cmd.Parameters.Add(new SqlParameter("ChildCustomerID", childCustomerID));
                if (supplierID != null) cmd.Parameters.Add(new SqlParameter("SupplierID", supplierID));
                cmd.Parameters.Add(new SqlParameter("ProductsWithoutWebshop", productsWithoutWebshop ? 1 : 0));
                if (productsWithoutWebshopCustomerID != null) cmd.Parameters.Add(new SqlParameter("ProductsWithoutWebshopCustomerID", productsWithoutWebshopCustomerID));
                cmd.Parameters.Add(new SqlParameter("FilterBatchProducts", filterBatchProducts ? 1 : 0));
                cmd.Parameters.Add(new SqlParameter("Translations", translations ? 1 : 0));
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = cmd;
                // The procedure's result sets arrive as Table, Table1 and Table2 in order. These
                // mappings rename them to Categories, Webshops and Translations, and the Process
                // methods look the tables up by those names, so the procedure's result order must
                // match.
                adapter.TableMappings.Add("Table", "Categories");
                adapter.TableMappings.Add("Table1", "Webshops");
                adapter.TableMappings.Add("Table2", "Translations");
                adapter.Fill(ds);
                // A null parentID selects root rows. isWebShop false makes product counts come
                // from the row columns, and it fills the admin fields such as CustomerID,
                // SupplierID and isDeleted.
                categories = ProcessCategoriesDataSet(ds, null, languageCode, translations, customerID, customerCreatedCategories, childCustomerID, noEmptyCategories, filterBatchProducts, false);
            }
            catch (Exception e)
            {
                // Rethrows whatever the command or the tree building raised; the finally block
                // still closes the connection first.
                throw e;
            }
            finally
            {
                // Runs on success and on failure, so the connection opened above is released in
                // every path.
                CloseConnection(conn);
            }

            return categories;
        }

        /// <summary>
        /// Same call and tree building as getCategories, with an extra Name parameter. The roots
        /// are then filtered so that only those with a non-empty name remain.
        /// </summary>
        public List<Category> getCategoriesByName(string languageCode, bool translations, bool deleted, int? customerID, bool customerCreatedCategories,
            int? existsOnWebshopCustomerID, int? childCustomerID, int? supplierID, bool productsWithoutWebshop, int? productsWithoutWebshopCustomerID, bool filterBatchProducts, bool noEmptyCategories, string name)
        {
            List<Category> categories = new List<Category>();
            List<Category> filteredCategories = new List<Category>();
            DataSet ds = new DataSet();

            SqlConnection conn = OpenConnection();
            try
            {
                //Populate new DataSet with all data
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetCategories]";
                cmd.Parameters.Add(new SqlParameter("Deleted", deleted ? 1 : 0));
                if (languageCode != "all") cmd.Parameters.Add(new SqlParameter("LanguageCode", languageCode));
                if (customerID != null) cmd.Parameters.Add(new SqlParameter("CustomerID", customerID));
                cmd.Parameters.Add(new SqlParameter("customerCreatedCategories", customerCreatedCategories ? 1 : 0));
                if (existsOnWebshopCustomerID != null) cmd.Parameters.Add(new SqlParameter("ExistsOnWebshopCustomerID", existsOnWebshopCustomerID));
                if (childCustomerID != null) cmd.Parameters.Add(new SqlParameter("ChildCustomerID", childCustomerID));
                if (supplierID != null) cmd.Parameters.Add(new SqlParameter("SupplierID", supplierID));
                cmd.Parameters.Add(new SqlParameter("ProductsWithoutWebshop", productsWithoutWebshop ? 1 : 0));
                if (productsWithoutWebshopCustomerID != null) cmd.Parameters.Add(new SqlParameter("ProductsWithoutWebshopCustomerID", productsWithoutWebshopCustomerID));
                cmd.Parameters.Add(new SqlParameter("FilterBatchProducts", filterBatchProducts ? 1 : 0));
                cmd.Parameters.Add(new SqlParameter("Translations", translations ? 1 : 0));
                // Name is always added, even when null, unlike the optional IDs, which are left
                // off when null.
                cmd.Parameters.Add(new SqlParameter("Name", name));
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = cmd;
                adapter.TableMappings.Add("Table", "Categories");
                adapter.TableMappings.Add("Table1", "Webshops");
                adapter.TableMappings.Add("Table2", "Translations");
                adapter.Fill(ds);
                categories = ProcessCategoriesDataSet(ds, null, languageCode, translations, customerID, customerCreatedCategories, childCustomerID, noEmptyCategories, filterBatchProducts, false);
                // Only the root list is filtered. Subcategories whose Name is null or empty stay
                // inside their parents. Names here may already be replaced by translated text in
                // ProcessCategoriesDataSet.
                filteredCategories = (from o in categories
                                      where o.Name != "" && o.Name != null
                                      select o).ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }

            return filteredCategories;
        }

        /// <summary>
        /// Reads one page of categories from GetCategoriesWithPagination and builds a tree from the
        /// rows returned. Roots are rows with a null ParentID, and children are attached by
        /// matching ParentID. The result has no webshop links or product counts. Its only count is
        /// TotalItemsCount, which is taken when the procedure supplies that column.
        /// </summary>
        public List<Category> getCategoriesWithPagination(string languageCode, bool translations, bool includeDeleted, int? categoryID, 
            int? customerID, int? pageSize, int? pageIndex, string name)
        {
            List<Category> categories = new List<Category>();
            DataSet ds = new DataSet();

            SqlConnection conn = OpenConnection();
            try
            {
                //Populate new DataSet with all data
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[GetCategoriesWithPagination]";
                    // This procedure takes IncludeDeleted, while GetCategories takes Deleted. Both
                    // are sent as 1 or 0.
                    cmd.Parameters.Add(new SqlParameter("IncludeDeleted", includeDeleted ? 1 : 0));
                    if (languageCode != "all") cmd.Parameters.Add(new SqlParameter("LanguageCode", languageCode));
                    if (customerID != null) cmd.Parameters.Add(new SqlParameter("CustomerID", customerID));
                    if (categoryID != null) cmd.Parameters.Add(new SqlParameter("CategoryID", categoryID));
                    if (pageSize != null) cmd.Parameters.Add(new SqlParameter("PageSize", pageSize));
                    if (pageIndex != null) cmd.Parameters.Add(new SqlParameter("PageIndex", pageIndex));
                    // Unlike getCategoriesByName, a null name is left off rather than sent.
                    if (name != null) cmd.Parameters.Add(new SqlParameter("Name", name));
                    SqlDataAdapter adapter = new SqlDataAdapter();
                    adapter.SelectCommand = cmd;
                    // Only two result sets are mapped here. ProcessCategoryPagination reads the
                    // Translations table without a null check, so the procedure must return a
                    // second result set.
                    adapter.TableMappings.Add("Table", "Categories");
                    adapter.TableMappings.Add("Table1", "Translations");
                    adapter.Fill(ds);
                    // The DataTable.Select filter picks the roots. A row whose ParentID points to
                    // a category not on this page is neither a root nor anyone's child, so it is
                    // left out of the result.
                    DataRow[] parentRows = ds.Tables["Categories"].Select("ParentID IS NULL");
                    // ProcessCategoryPagination already returns a List; ToList makes a second list
                    // holding the same Category objects.
                    categories = ProcessCategoryPagination(ds, parentRows, null, languageCode, translations).ToList();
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

            return categories;
        }

        /// <summary>
        /// Returns the procedure's JSON output as a string instead of building objects.
        /// ExecuteScalar takes the first column of the first row. No row gives null, and a NULL
        /// cell gives an empty string through DBNull.ToString.
        /// </summary>
        public string getCategoriesWithPaginationJSON(string languageCode, bool translations, bool includeDeleted, int? categoryID,
            int? customerID, int? pageSize, int? pageIndex)
        {
            object categoriesJSON = string.Empty;
            SqlConnection conn = OpenConnection();
            try
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[GetCategoriesWithPagination_JSON]";
                    cmd.Parameters.Add(new SqlParameter("IncludeDeleted", includeDeleted ? 1 : 0));
                    if (languageCode != "all") cmd.Parameters.Add(new SqlParameter("LanguageCode", languageCode));
                    if (customerID != null) cmd.Parameters.Add(new SqlParameter("CustomerID", customerID));
                    if (categoryID != null) cmd.Parameters.Add(new SqlParameter("CategoryID", categoryID));
                    // The translations flag is always sent here as 1 or 0, under a lower-case
                    // parameter name.
                    cmd.Parameters.Add(new SqlParameter("translations", translations ? 1 : 0));
                    if (pageSize != null) cmd.Parameters.Add(new SqlParameter("PageSize", pageSize));
                    if (pageIndex != null) cmd.Parameters.Add(new SqlParameter("PageIndex", pageIndex));
                    // The initial string.Empty is always overwritten here whenever the call
                    // succeeds, so it never reaches the caller.
                    categoriesJSON = cmd.ExecuteScalar();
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

            // The null-conditional call turns a missing row into a null return rather than an
            // exception.
            return categoriesJSON?.ToString();
        }

        /// <summary>
        /// Builds the category tree shown on a customer's webshop, optionally narrowed to products
        /// carrying the given tag IDs. It uses GetCategoriesForWebshop and hands the result to
        /// ProcessCategoriesDataSet in webshop mode. That mode counts distinct products from a
        /// second result set, keeps only two levels and drops every category with zero products.
        /// </summary>
        public List<Category> getWebshopCategories(string languageCode, int customerID, int? userID, List<int> productTagIDs, bool IsChildShop=false, int? CampaignId=null)
        {
            List<Category> categories = new List<Category>();
            DataSet ds = new DataSet();

            SqlConnection conn = OpenConnection();
            try
            {
                //Populate new DataSet with all data
                SqlCommand cmd = conn.CreateCommand();
                // Allows up to 360 seconds for this procedure, instead of the default command
                // timeout of 30 seconds.
                cmd.CommandTimeout = 360;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetCategoriesForWebshop]";
                cmd.Parameters.Add(new SqlParameter("LanguageCode", languageCode));
                cmd.Parameters.Add(new SqlParameter("CustomerID", customerID));
                // IsChildShop and CampaignId are added on every call, including a null CampaignId,
                // while UserID is added only when it has a value.
                cmd.Parameters.Add(new SqlParameter("IsChildShop", IsChildShop));
                cmd.Parameters.Add(new SqlParameter("CampaignId", CampaignId));
                if (userID != null) cmd.Parameters.Add(new SqlParameter("UserID", userID));
                // A null list leaves the table-valued parameter off. An empty list still sends a
                // table with no rows.
                if (productTagIDs != null)
                {
                    DataTable tvpt = new DataTable("Tags");
                    // The single column is created with the default string type; the server
                    // converts the tag IDs to the table type's column by position.
                    tvpt.Columns.Add("ProductTagID");
                    foreach (int productTagID in productTagIDs)
                    {
                        tvpt.Rows.Add(productTagID);
                    }
                    // Marking the parameter as Structured makes SqlClient send the DataTable as a
                    // table-valued parameter.
                    SqlParameter sqlParam = cmd.Parameters.AddWithValue("ProductTagIDs", tvpt);
                    sqlParam.SqlDbType = SqlDbType.Structured;
                }
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = cmd;
                // The second result set is named ProductsCategories; webshop mode reads it to
                // count products. There is no Webshops or Translations table in this DataSet.
                adapter.TableMappings.Add("Table", "Categories");
                adapter.TableMappings.Add("Table1", "ProductsCategories");
                adapter.Fill(ds);
                // The arguments fix the mode. Translations is false, and customerCreatedCategories
                // is false with a non-null customerID, so parents come from WebShopParentID.
                // childCustomerID is null, noEmptyCategories is true, filterBatchProducts is true
                // (it has no effect in webshop mode), and isWebShop is true.
                categories = ProcessCategoriesDataSet(ds, null, languageCode, false, customerID, false, null, true, true, true);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }

            return categories;
        }

        /// <summary>
        /// Loads one category with its direct and deeper subcategories. It calls GetCategories with
        /// the CategoryID filter and passes the filled DataSet to ProcessCategoryDataSet. It
        /// returns null when the requested ID is not among the returned rows. The optional filters
        /// mirror getCategories, but customerCreatedCategories, the child and webshop customer IDs
        /// and noEmptyCategories are not part of this call.
        /// </summary>
        public Category getCategory(int categoryID, string languageCode, bool translations, bool deleted, 
            int? customerID, int? supplierID, bool productsWithoutWebshop, int? productsWithoutWebshopCustomerID = null, bool filterBatchProducts = false)
        {
            Category category;
            DataSet ds = new DataSet();

            SqlConnection conn = OpenConnection();
            try
            {
                //Populate new DataSet with all data
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetCategories]";
                // CategoryID is always sent here; the other readers of the same procedure leave it
                // off.
                cmd.Parameters.Add(new SqlParameter("CategoryID", categoryID));
                cmd.Parameters.Add(new SqlParameter("Deleted", deleted ? 1 : 0));
                if (languageCode != "all") cmd.Parameters.Add(new SqlParameter("LanguageCode", languageCode));
                if (customerID != null) cmd.Parameters.Add(new SqlParameter("CustomerID", customerID));
                if (supplierID != null) cmd.Parameters.Add(new SqlParameter("SupplierID", supplierID));
                cmd.Parameters.Add(new SqlParameter("ProductsWithoutWebshop", productsWithoutWebshop ? 1 : 0));
                if (productsWithoutWebshopCustomerID != null) cmd.Parameters.Add(new SqlParameter("ProductsWithoutWebshopCustomerID", productsWithoutWebshopCustomerID));
                cmd.Parameters.Add(new SqlParameter("FilterBatchProducts", filterBatchProducts ? 1 : 0));
                cmd.Parameters.Add(new SqlParameter("Translations", translations ? 1 : 0));
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = cmd;
                adapter.TableMappings.Add("Table", "Categories");
                adapter.TableMappings.Add("Table1", "Webshops");
                adapter.TableMappings.Add("Table2", "Translations");
                adapter.Fill(ds);
                // ProcessCategoryDataSet reads the Webshops table without a null check, so the
                // procedure must return at least two result sets for this call.
                category = ProcessCategoryDataSet(ds, categoryID, languageCode, translations, customerID, filterBatchProducts);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }

            return category;
        }

        /// <summary>
        /// Recursively turns the given rows into Category objects, attaching as children every row
        /// whose ParentID equals the current CategoryID. The depth of the result follows the parent
        /// links in the DataSet. Those links must form a tree, because a category that is its own
        /// ancestor would make the recursion never end.
        /// </summary>
        public List<Category> ProcessCategoryPagination(DataSet ds, IEnumerable<DataRow> drowCategory, int? parentcategoryID, string languageCode, bool translations)
        {
            List<Category> categories = new List<Category>();
            // "all" in any letter case becomes "en" for the name lookup. Every other code is used
            // unchanged.
            languageCode = languageCode.ToLower() == "all" ? "en" : languageCode;
            Category category;
            IEnumerable<DataRow> subCategoryRows = null;

            foreach (DataRow row in drowCategory)
            {
                // A null ParentID becomes 0 here, and so does a null CustomerID, not null as in
                // the other builders. ImageURL and IconURL join the FilesURL40 app setting with
                // "/CategoryImages/" and the file name. TotalItemsCount falls back to 0 when the
                // result set has no such column.
                category = new Category
                {
                    CategoryID = (int)row["CategoryID"],
                    ImageURL = row["ImageName"] == DBNull.Value ? null : ConfigurationManager.AppSettings["FilesURL40"] + "/CategoryImages/" + (string)row["ImageName"],
                    ParentID = row["ParentID"] == DBNull.Value ? 0 : (int)row["ParentID"],
                    IconURL = row["IconName"]== DBNull.Value ? null : ConfigurationManager.AppSettings["FilesURL40"] + "/CategoryImages/" + (string)row["IconName"],
                    isDeleted = (bool)row["isDeleted"],
                    TotalItemsCount = ds.Tables["Categories"].Columns.Contains("TotalItemsCount") ? (int)row["TotalItemsCount"] : 0,
                    CustomerID = row["CustomerID"] == DBNull.Value ? 0 : (int)row["CustomerID"]
                };
                // The full translation list is attached only on request; it holds every
                // Translations row whose ObjectID equals this category's ID.
                if (translations)
                {
                    //Get Category translations
                    Translations translationData = new Translations();
                    category.Translations = translationData.ProcessDataRows(ds.Tables["Translations"].Select(string.Format("ObjectID = {0}", (int)row["CategoryID"])));
                }

                // Without any translation rows, Name is left unset, because this builder never
                // reads a CategoryName column. The table itself must exist, or this line throws.
                if (ds.Tables["Translations"].Rows.Count > 0)
                {
                    category.Name = DTHelper.DTTranslations(ds, (int)row["CategoryID"], languageCode, "CategoryName");
                }
                // The children are found by scanning the whole Categories table once per row, so
                // large result sets cost time roughly in proportion to the square of the row
                // count.
                subCategoryRows = ds.Tables["Categories"].Select(string.Format("ParentID = {0}", (int)row["CategoryID"]));
                // The recursion passes the child rows and the same language and flag, so every
                // level resolves names in the same language.
                category.SubCategories = ProcessCategoryPagination(ds, subCategoryRows, (int)row["CategoryID"], languageCode, translations);
                categories.Add(category);
            }

            return categories;
        }

        /// <summary>
        /// Builds one level of the category tree: every row whose effective parent equals parentID,
        /// each with its subtree below it. It is called with a null parentID for the roots and
        /// calls itself for each child level. The parent link is taken from WebShopParentID or
        /// ParentID depending on the customer flags. In webshop mode product counts come from a
        /// ProductsCategories table and the tree stops after two levels. Otherwise counts and admin
        /// fields come from the row's own columns.
        /// </summary>
        public List<Category> ProcessCategoriesDataSet(DataSet ds, int? parentID, string languageCode, bool translations, int? customerID,
            bool customerCreatedCategories, int? childCustomerID, bool noEmptyCategories, bool filterBatchProducts, bool isWebShop)
        {
            Category category;
            List<Category> allcategories = new List<Category>();
            // Each call scans every row in the table, whatever its depth, and keeps only those
            // whose effective parent matches.
            foreach (DataRow row in ds.Tables["Categories"].Rows)
            {
                int? rowParentID = null;

                // With a customer given and customerCreatedCategories false, the tree follows
                // WebShopParentID. In every other case it follows ParentID. The recursion passes
                // the same two values, so one column is used for the whole tree.
                if (customerID != null && !customerCreatedCategories)
                {
                    rowParentID = row["WebShopParentID"] != DBNull.Value ? (int?)row["WebShopParentID"] : null;
                }
                else
                {
                    rowParentID = row["ParentID"] != DBNull.Value ? (int?)row["ParentID"] : null;
                }
                
                // Only at the root call, and only when both customer IDs are given, a row whose
                // parent is missing from the result set is promoted to a root. For example, row 12
                // with parent 4, where no row has CategoryID 4, gets rowParentID null and appears
                // at the top. The recursion passes childCustomerID as null, so deeper levels never
                // promote.
                if (parentID == null && childCustomerID != null && customerID != null && rowParentID != null)
                {
                    if (ds.Tables["Categories"].Select(string.Format("CategoryID = {0}", rowParentID.Value)).Length == 0)
                    {
                        rowParentID = null;
                    }
                }

                // Lifted nullable comparison: two nulls are equal, which is how roots match the
                // initial null parentID.
                if (rowParentID == parentID)
                {
                    // Name starts as the CategoryName column and may be replaced further down by
                    // translated text.
                    category = new Category
                    {
                        CategoryID = (int)row["CategoryID"],
                        Name = row["CategoryName"].ToString(),
                        ParentID = rowParentID,
                        IconURL = row["IconName"] == DBNull.Value ? null : ConfigurationManager.AppSettings["FilesURL40"] + "/CategoryImages/" + (string)row["IconName"]
                    };
                    // The outside-webshop count adds the row's ProductsMainCount and
                    // ProductsSubcategoriesCount; for example, 3 and 4 give 7.
                    if (!isWebShop)
                    {
                        category.ProductsMainCount = (int)row["ProductsMainCount"];
                        category.ProductsCount = (int)row["ProductsMainCount"] + (int)row["ProductsSubcategoriesCount"];
                    }
                    else
                    {
                        // Webshop mode counts distinct ProductIDs among ProductsCategories rows
                        // whose CategoryID or ParentCategoryID equals this category. For example,
                        // rows (5, null, 10), (7, 5, 10) and (7, 5, 11) give category 5 the
                        // products 10, 10 and 11, so ProductsCount is 2.
                        category.ProductsCount = (from x in ds.Tables["ProductsCategories"].Select()
                                                  where x.Field<int>("CategoryID") == category.CategoryID 
                                                  || x.Field<int?>("ParentCategoryID") == category.CategoryID
                                                  select x.Field<int>("ProductID")).Distinct().Count();
                    }

                    // In webshop mode children are built only under roots, so the tree stops at
                    // two levels. Outside it, recursion continues as deep as the parent links go.
                    if (!isWebShop || parentID == null)
                        category.SubCategories = new Categories().ProcessCategoriesDataSet(ds, (int)row["CategoryID"], languageCode, translations, customerID, 
                            customerCreatedCategories, null, noEmptyCategories, filterBatchProducts, isWebShop);

                    // The admin fields are filled only outside webshop mode. A webshop category
                    // keeps just its ID, name, parent, icon URL, count and children.
                    if(!isWebShop)
                    {
                        category.CustomerID = row["CustomerID"] == DBNull.Value ? (int?)null : (int)row["CustomerID"];
                        category.ImageName = row["ImageName"] == DBNull.Value ? null : row["ImageName"].ToString();
                        category.ImageURL = row["ImageName"] == DBNull.Value ? null : ConfigurationManager.AppSettings["FilesURL40"] + "/CategoryImages/" + (string)row["ImageName"];
                        category.IconName = row["IconName"] == DBNull.Value ? null : row["IconName"].ToString();
                        // A positive number gives true, zero or less gives false, and NULL leaves
                        // the value null.
                        category.ExistsOnCustomerWebshop = row["ExistsOnCustomerWebshop"] != DBNull.Value ? ((int)row["ExistsOnCustomerWebshop"] > 0) : (bool?)null;
                        category.SupplierID = row["SupplierID"] == DBNull.Value ? (int?)null : (int)row["SupplierID"];
                        category.SupplierCategoryID = row["SupplierCategoryID"] == DBNull.Value ? null : row["SupplierCategoryID"].ToString();
                        category.isDeleted = (bool)row["isDeleted"];
                        // For example, a count of 7 and a ProductsSubcategoriesBatchesCount of 2
                        // give 9. This runs after the children were built, so their own counts are
                        // independent of it.
                        if (filterBatchProducts)
                        {
                            //Add nr of products that have batches
                            category.ProductsCount += (int)row["ProductsSubcategoriesBatchesCount"];
                        }
                    }

                    // Asking for translations requires a Translations table in the DataSet; the
                    // webshop reader always passes false.
                    if (translations)
                    {
                        //Get Category translations
                        Translations translationData = new Translations();
                        category.Translations = translationData.ProcessDataRows(ds.Tables["Translations"].Select(string.Format("ObjectID = {0}", (int)row["CategoryID"])));
                    }

                    // The Webshops table exists only when the reader mapped it and the procedure
                    // returned that result set. Otherwise the webshop links stay unset.
                    if (ds.Tables["Webshops"] != null)
                    {
                        Customers customers = new Customers();
                        category.Webshops = customers.ProcessCategoryDataRows(ds.Tables["Webshops"].Select(string.Format("CategoryID = {0}", (int)row["CategoryID"])));
                    }

                    // When translation rows exist, DTHelper.DTTranslations supplies the name for
                    // this category ID and language code. It replaces the CategoryName value read
                    // above.
                    if (ds.Tables["Translations"] != null && ds.Tables["Translations"].Rows.Count > 0)
                    {
                        category.Name = DTHelper.DTTranslations(ds, (int)row["CategoryID"], languageCode, "CategoryName");
                    }


                    //Return category only if it has products or noEmptyCategories is false
                    if (category.ProductsCount > 0 || !noEmptyCategories)
                    {
                        // With noEmptyCategories true, a category whose ProductsCount is 0 is
                        // dropped together with its already built subtree. A parent that is kept
                        // can still end up with no children, because each level is filtered on its
                        // own counts.
                        allcategories.Add(category);
                    }
                }
            }

            return allcategories;
        }

        /// <summary>
        /// Finds the row for categoryID and builds one fully populated Category from it.
        /// Subcategories come from ProcessCategoriesDataSet in non-webshop mode, with
        /// customerCreatedCategories false and noEmptyCategories false. Returns null when no row
        /// matches. Name is taken from the CategoryName column only, with no translated override.
        /// </summary>
        public Category ProcessCategoryDataSet(DataSet ds, int categoryID, string languageCode, bool translations, int? customerID, bool filterBatchProducts)
        {
            Category category;

            // A linear search over all rows; the first row with the ID wins.
            foreach (DataRow row in ds.Tables["Categories"].Rows)
            {
                if ((int)row["CategoryID"] == categoryID)
                {
                    // Needs the Webshops table to exist. Subcategories are nested by
                    // WebShopParentID when customerID is non-null, because
                    // customerCreatedCategories is passed as false. The category's own ParentID is
                    // always read from the ParentID column.
                    category = new Category
                    {
                        CategoryID = (int)row["CategoryID"],
                        Name = row["CategoryName"].ToString(),
                        ParentID = row["ParentID"] == DBNull.Value ? (int?)null : (int)row["ParentID"],
                        CustomerID = row["CustomerID"] == DBNull.Value ? (int?)null : (int)row["CustomerID"],
                        ImageName = row["ImageName"] == DBNull.Value ? null : row["ImageName"].ToString(),
                        ImageURL = row["ImageName"] == DBNull.Value ? null : ConfigurationManager.AppSettings["FilesURL40"] + "/CategoryImages/" + (string)row["ImageName"],
                        IconName = row["IconName"] == DBNull.Value ? null : row["IconName"].ToString(),
                        IconURL = row["IconName"] == DBNull.Value ? null : ConfigurationManager.AppSettings["FilesURL40"] + "/CategoryImages/" + (string)row["IconName"],
                        ProductsCount = (int)row["ProductsMainCount"] + (int)row["ProductsSubcategoriesCount"],
                        ProductsMainCount = (int)row["ProductsMainCount"],
                        ExistsOnCustomerWebshop = row["ExistsOnCustomerWebshop"] != DBNull.Value ? ((int)row["ExistsOnCustomerWebshop"] > 0) : (bool?)null,
                        isDeleted = (bool)row["isDeleted"],
                        SupplierID = row["SupplierID"] == DBNull.Value ? (int?)null : (int)row["SupplierID"],
                        SupplierCategoryID = row["SupplierCategoryID"] == DBNull.Value ? null : row["SupplierCategoryID"].ToString(),
                        Webshops = new Customers().ProcessCategoryDataRows(ds.Tables["Webshops"].Select(string.Format("CategoryID = {0}", (int)row["CategoryID"]))),
                        SubCategories = new Categories().ProcessCategoriesDataSet(ds, (int)row["CategoryID"], languageCode, translations,  customerID, false, null, false, filterBatchProducts, false)
                    };

                    // For example, a main count of 3, a subcategory count of 4 and a batch count
                    // of 2 give a ProductsCount of 9.
                    if (filterBatchProducts)
                    {
                        //Add nr of products that have batches
                        category.ProductsCount += (int)row["ProductsSubcategoriesBatchesCount"];
                    }

                    // The list holds every Translations row with this ObjectID. Asking for it
                    // requires the Translations table to exist.
                    if (translations)
                    {
                        //Get Category translations
                        Translations translationData = new Translations();
                        category.Translations = translationData.ProcessDataRows(ds.Tables["Translations"].Select(string.Format("ObjectID = {0}", (int)row["CategoryID"])));
                    }

                    // Returns straight from the loop; any later row with the same ID is ignored.
                    return category;
                }
            }
            // Reached only when no row carries the requested ID, including when the Categories
            // table is empty.
            return null;
        }

        /// <summary>
        /// Inserts a category, and its translations when given, through CreateCategory and returns
        /// the new CategoryID. Returns null for a null category or when the procedure leaves the
        /// output NULL.
        /// </summary>
        public int? createCategory(Category category)
        {
            // A null category returns null before any connection is opened.
            if (category == null)
            {
                return null;
            }

            int? categoryID = null;
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[CreateCategory]";
                //Add table-valued parameters
                DataTable tvpc = new DataTable("Category");
                // These columns are created with the default string type. Table-valued parameters
                // map columns by position, so the order of these Add calls must match the server's
                // table type.
                tvpc.Columns.Add("CategoryID");
                tvpc.Columns.Add("ParentID");
                tvpc.Columns.Add("CustomerID");
                tvpc.Columns.Add("ImageName");
                tvpc.Columns.Add("IconName");
                tvpc.Columns.Add("SupplierID");
                tvpc.Columns.Add("SupplierCategoryID");
                tvpc.Columns.Add("isDeleted");
                tvpc.Columns.Add("Action");
                // CategoryID is null because the server assigns it, a null isDeleted is sent as 0,
                // and Action is the literal "insert".
                tvpc.Rows.Add(null, category.ParentID, category.CustomerID, Utils.EmptyString2DBNull(category.ImageName), Utils.EmptyString2DBNull(category.IconName),
                    category.SupplierID, Utils.EmptyString2DBNull(category.SupplierCategoryID), category.isDeleted == null ? (object)0 : category.isDeleted,  "insert");
                SqlParameter tvp_cparam = cmd.Parameters.AddWithValue("CategoryTableParameter", tvpc);
                tvp_cparam.SqlDbType = SqlDbType.Structured;
                // Without a Translations list the table parameter is left off entirely, rather
                // than sent with no rows.
                if (category.Translations != null)
                {
                    DataTable tvpt = new DataTable("Translations");
                    tvpt.Columns.Add("TranslationID");
                    tvpt.Columns.Add("LanguageID");
                    tvpt.Columns.Add("LanguageCode");
                    tvpt.Columns.Add("ObjectID");
                    tvpt.Columns.Add("ObjectType");
                    tvpt.Columns.Add("PropertyName");
                    tvpt.Columns.Add("PropertyValue");
                    tvpt.Columns.Add("ParentUID");
                    tvpt.Columns.Add("Action");
                    foreach (Translation translation in category.Translations)
                    {
                        // ObjectID is null because the new category's ID does not exist yet. Each
                        // row is marked with ObjectType "Categories" and Action "insert".
                        tvpt.Rows.Add(null, translation.LanguageID, translation.LanguageCode, null, "Categories", translation.PropertyName,
                            Utils.EmptyString2DBNull(translation.PropertyValue), null, "insert");
                    }
                    SqlParameter tvp_tparam = cmd.Parameters.AddWithValue("TranslationsTableParameter", tvpt);
                    tvp_tparam.SqlDbType = SqlDbType.Structured;
                }

                //to get the new CategoryID
                SqlParameter paramCategoryID = cmd.Parameters.Add(new SqlParameter("CategoryID", SqlDbType.Int));
                // The procedure writes the new ID into this output parameter; it is read only
                // after ExecuteNonQuery returns.
                paramCategoryID.Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();
                // A NULL output gives null; otherwise the boxed int is unboxed.
                categoryID = Convert.IsDBNull(paramCategoryID.Value) ? null : (int?)paramCategoryID.Value;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }

            return categoryID;
        }

        /// <summary>
        /// Sends one category row, and optionally its translation rows, to UpdateCategory. The
        /// categoryID argument, not any ID in the object, identifies the row. Returns true when the
        /// command completes, false only for a null category; failures propagate as exceptions.
        /// </summary>
        public bool updateCategory(Category category, int categoryID)
        {
            if (category == null)
            {
                return false;
            }

            bool result = false;
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[UpdateCategory]";
                //Add table-valued parameters
                DataTable tvpc = new DataTable("Category");
                tvpc.Columns.Add("CategoryID");
                tvpc.Columns.Add("ParentID");
                tvpc.Columns.Add("CustomerID");
                tvpc.Columns.Add("ImageName");
                tvpc.Columns.Add("IconName");
                tvpc.Columns.Add("SupplierID");
                tvpc.Columns.Add("SupplierCategoryID");
                tvpc.Columns.Add("isDeleted");
                tvpc.Columns.Add("Action");
                // Unlike createCategory, isDeleted is passed as it stands, and Action comes from
                // the category's Action value in lower case.
                tvpc.Rows.Add(categoryID, category.ParentID, category.CustomerID, Utils.EmptyString2DBNull(category.ImageName), 
                    Utils.EmptyString2DBNull(category.IconName), category.SupplierID, Utils.EmptyString2DBNull(category.SupplierCategoryID), 
                    category.isDeleted, category.Action.ToString().ToLower());
                SqlParameter tvp_cparam = cmd.Parameters.AddWithValue("CategoryTableParameter", tvpc);
                tvp_cparam.SqlDbType = SqlDbType.Structured;
                if (category.Translations != null)
                {
                    DataTable tvpt = new DataTable("Translations");
                    tvpt.Columns.Add("TranslationID");
                    tvpt.Columns.Add("LanguageID");
                    tvpt.Columns.Add("LanguageCode");
                    tvpt.Columns.Add("ObjectID");
                    tvpt.Columns.Add("ObjectType");
                    tvpt.Columns.Add("PropertyName");
                    tvpt.Columns.Add("PropertyValue");
                    tvpt.Columns.Add("ParentUID");
                    tvpt.Columns.Add("Action");
                    foreach (Translation translation in category.Translations)
                    {
                        // Each translation row carries its own TranslationID and lower-cased
                        // Action, and all of them point at categoryID as their ObjectID.
                        tvpt.Rows.Add(translation.TranslationID, translation.LanguageID, translation.LanguageCode, categoryID, "Categories", translation.PropertyName,
                            Utils.EmptyString2DBNull(translation.PropertyValue), null, translation.Action.ToString().ToLower());
                    }
                    SqlParameter tvp_tparam = cmd.Parameters.AddWithValue("TranslationsTableParameter", tvpt);
                    tvp_tparam.SqlDbType = SqlDbType.Structured;
                }
                cmd.ExecuteNonQuery();
                // Set only after ExecuteNonQuery returns. An exception skips this line and is
                // rethrown, so false never signals a database failure.
                result = true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }

            return result;
        }

        /// <summary>
        /// Deletes a category through DeleteCategory and returns the procedure's text result. If
        /// anything throws, the exception's message is returned instead of being rethrown, so
        /// callers receive both kinds of outcome as a string.
        /// </summary>
        public string deleteCategory(int categoryID)
        {
            string resultMessage = "";
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[DeleteCategory]";
                cmd.Parameters.Add(new SqlParameter("CategoryID", categoryID));
                // The output parameter holds up to 200 characters; longer text from the procedure
                // is cut to that size.
                SqlParameter paramResult = cmd.Parameters.Add(new SqlParameter("Result", SqlDbType.NVarChar, 200));
                paramResult.Direction = ParameterDirection.Output;

                cmd.ExecuteNonQuery();

                // A NULL output gives null, which differs from the initial empty string.
                resultMessage = Convert.IsDBNull(paramResult.Value) ? null : (string)paramResult.Value;

            }
            catch (Exception e)
            {
                // The only catch in this class that does not rethrow; the error text becomes the
                // return value.
                resultMessage = e.Message;
            }
            finally
            {
                CloseConnection(conn);
            }

            return resultMessage;
        }

        /// <summary>
        /// Calls AddCompanyCategory and returns true only when the procedure's return value is
        /// exactly 1. Any other value gives false, and errors are rethrown.
        /// </summary>
        public bool addCompanyCategory(int categoryID, int customerID, int? parentID)
        {
            int returnvalue = 0;
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[AddCompanyCategory]";
                cmd.Parameters.Add(new SqlParameter("CategoryID", categoryID));
                cmd.Parameters.Add(new SqlParameter("CustomerID", customerID));
                // ParentID is sent only when given.
                if (parentID!= null) cmd.Parameters.Add(new SqlParameter("ParentID", parentID));
                SqlParameter paramResult = cmd.Parameters.Add("@ReturnVal", SqlDbType.Int);
                // With ReturnValue direction, the parameter receives the procedure's RETURN
                // status; the name @ReturnVal has no effect on that.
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

            // For example, a return value of 0 or 2 both give false.
            return returnvalue == 1;
        }

        /// <summary>
        /// Calls RemoveCompanyCategory and reports success only for a return value of exactly 1, in
        /// the same way as addCompanyCategory.
        /// </summary>
        public bool removeCompanyCategory(int categoryID, int customerID)
        {
            int returnvalue = 0;
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[RemoveCompanyCategory]";
                cmd.Parameters.Add(new SqlParameter("CategoryID", categoryID));
                cmd.Parameters.Add(new SqlParameter("CustomerID", customerID));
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
        /// Maps product-category rows to Product_Category objects, one per row in the order given.
        /// The rows must carry CategoryID, CategoryName, SubCategoryName, CustomerID and
        /// CustomerName columns.
        /// </summary>
        public List<Product_Category> ProcessProductDataRows(IEnumerable<DataRow> rows)
        {
            List<Product_Category> productCategories = new List<Product_Category>();
            foreach (DataRow row in rows)
            {
                // NULL names become null, and a NULL CustomerName becomes a fixed platform name
                // literal rather than null.
                productCategories.Add(new Product_Category()
                {
                    CategoryID = (int)row["CategoryID"],
                    Name = row["CategoryName"] == DBNull.Value ? null : row["CategoryName"].ToString(),
                    SubCategoryName = row["SubCategoryName"] == DBNull.Value ? null : row["SubCategoryName"].ToString(),
                    CustomerID = row["CustomerID"] == DBNull.Value ? (int?)null : (int)row["CustomerID"],
                    CustomerName = row["CustomerName"] == DBNull.Value ? "LINK Network Platform" : row["CustomerName"].ToString()
                });
            }
            return productCategories;
        }

        /// <summary>
        /// Reduced mapping for webshop use: only CategoryID and a nullable Name are read, so the
        /// rows need no other columns.
        /// </summary>
        public List<Product_Category> ProcessProductDataRowsForWebshop(IEnumerable<DataRow> rows)
        {
            List<Product_Category> productCategories = new List<Product_Category>();
            foreach (DataRow row in rows)
            {
                productCategories.Add(new Product_Category()
                {
                    CategoryID = (int)row["CategoryID"],
                    Name = row["CategoryName"] == DBNull.Value ? null : row["CategoryName"].ToString()
                });
            }
            return productCategories;
        }


        /// <summary>
        /// Looks up the category mapped to a supplier's own category code through the procedure's
        /// return value. A return of 0 is read as no match and gives null; for example, 57 gives 57
        /// and 0 gives null.
        /// </summary>
        public int? getCategoryIDBySupplierCategoryID(int supplierID, string supplierCategoryID)
        {
            int? categoryID = null;
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetCategoryIDBySupplierCategoryID]";
                cmd.Parameters.Add(new SqlParameter("SupplierID", supplierID));
                cmd.Parameters.Add(new SqlParameter("SupplierCategoryID", supplierCategoryID));
                SqlParameter paramResult = cmd.Parameters.Add("@ReturnVal", SqlDbType.Int);
                paramResult.Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();
                // The return value is unboxed twice; a zero becomes null instead of a category ID.
                categoryID = (int)paramResult.Value != 0 ? (int?)paramResult.Value : null;

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }
            return categoryID;
        }

        /// <summary>
        /// Compares the products of two customer categories described by cc. It fills four result
        /// sets, lets ProcessCompareCategoriesDataSet write names, set differences and counts into
        /// cc, and returns the same object it was given. cc must not be null, since its IDs are
        /// read to build the parameters.
        /// </summary>
        public CategoriesCompare compareCategories(string languageCode, CategoriesCompare cc)
        {
            DataSet ds = new DataSet();

            SqlConnection conn = OpenConnection();
            try
            {
                //Populate new DataSet with all data
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[CompareCategories]";
                cmd.Parameters.Add(new SqlParameter("LanguageCode", languageCode));
                cmd.Parameters.Add(new SqlParameter("CategoryID1", cc.CategoryID1));
                cmd.Parameters.Add(new SqlParameter("CustomerID1", cc.CustomerID1));
                cmd.Parameters.Add(new SqlParameter("CategoryID2", cc.CategoryID2));
                cmd.Parameters.Add(new SqlParameter("CustomerID2", cc.CustomerID2));
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = cmd;
                // The procedure must return its four result sets in this order: details and
                // products for category 1, then details and products for category 2.
                adapter.TableMappings.Add("Table", "CustomerCategory1Details");
                adapter.TableMappings.Add("Table1", "Category1Products");
                adapter.TableMappings.Add("Table2", "CustomerCategory2Details");
                adapter.TableMappings.Add("Table3", "Category2Products");
                adapter.Fill(ds);

                // Works on cc in place; nothing is returned from this call.
                ProcessCompareCategoriesDataSet(ds, cc);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }

            return cc;
        }

        /// <summary>
        /// Fills cc from the four comparison tables. Names are taken from the first row of each
        /// details table. The set operations run only when neither category is marked as not found.
        /// Whatever the outcome, the two full product lists are cleared at the end, so only the
        /// derived lists and counts stay in cc.
        /// </summary>
        public void ProcessCompareCategoriesDataSet(DataSet ds, CategoriesCompare cc)
        {
            DataRow row;
            //Get details for Category 1 - Customer and Category name
            if (ds.Tables["CustomerCategory1Details"].Rows.Count > 0)
            {
                // Only the first details row is read; any further rows are ignored.
                row = ds.Tables["CustomerCategory1Details"].Rows[0];
                cc.CustomerName1 = row["CustomerName"].ToString();
                cc.CategoryName1 = row["CategoryName"].ToString();
            }
            else
            {
                // Only the category name is marked as not found; CustomerName1 keeps whatever
                // value cc already had.
                cc.CategoryName1 = "Category not found";
            }
            //Get details for Category 2 - Customer and Category name
            if (ds.Tables["CustomerCategory2Details"].Rows.Count > 0)
            {
                row = ds.Tables["CustomerCategory2Details"].Rows[0];
                cc.CustomerName2 = row["CustomerName"].ToString();
                cc.CategoryName2 = row["CategoryName"].ToString();
            }
            else
            {
                cc.CategoryName2 = "Category not found";
            }

            //if category exist, get products
            if (cc.CustomerName1 != "Customer not found" && cc.CategoryName1 != "Category not found" && 
                cc.CustomerName2 != "Customer not found" && cc.CategoryName2 != "Category not found")
            {
                // This block runs only when neither category name is the not-found text set above
                // and neither customer name equals the customer not-found text. Otherwise the
                // derived lists and counts keep their previous values in cc.
                ProductPreview pp;
                //Get products for both categories
                cc.Category1Products = new List<ProductPreview>();
                // Each product row becomes a ProductPreview; NULL columns turn into empty strings
                // through ToString.
                foreach (DataRow item in ds.Tables["Category1Products"].Rows)
                {
                    // The image URL is FilesURL40, then "/ProductImages/", then SupplierID,
                    // ProductIdManual and ImageName separated by slashes. For example, supplier 3,
                    // "A1" and "x.jpg" give "<FilesURL40>/ProductImages/3/A1/x.jpg".
                    pp = new ProductPreview { ProductID = (int)item["ProductID"], ProductIdManual = item["ProductIdManual"].ToString(), Name=item["ProductName"].ToString(),
                        ImageName=item["ImageName"].ToString(), ImageURL=ConfigurationManager.AppSettings["FilesURL40"] + "/ProductImages/" + item["SupplierID"].ToString() + "/" + item["ProductIdManual"].ToString() + "/"+item["ImageName"].ToString()};
                    cc.Category1Products.Add(pp);
                }
                // Counts every row returned, including repeated ProductIDs.
                cc.Category1NumberOfProducts = cc.Category1Products.Count;
                cc.Category2Products = new List<ProductPreview>();
                foreach (DataRow item in ds.Tables["Category2Products"].Rows)
                {
                    pp = new ProductPreview
                    {
                        ProductID = (int)item["ProductID"],
                        ProductIdManual = item["ProductIdManual"].ToString(),
                        Name = item["ProductName"].ToString(),
                        ImageName = item["ImageName"].ToString(),
                        ImageURL = ConfigurationManager.AppSettings["FilesURL40"] + "/ProductImages/" + item["SupplierID"].ToString() + "/" + item["ProductIdManual"].ToString() + "/" + item["ImageName"].ToString()
                    };
                    cc.Category2Products.Add(pp);
                }
                cc.Category2NumberOfProducts = cc.Category2Products.Count;

                cc.ProductsOnlyInCategory1 = new List<ProductPreview>();
                // Keeps the products of list 1 whose ProductID is absent from list 2.
                // SingleOrDefault throws if list 2 holds the same ProductID more than once, so
                // each ID must appear at most once there. Each item scans the other list, so the
                // work grows with the product of the two sizes.
                cc.ProductsOnlyInCategory1 = cc.Category1Products.Where(x => cc.Category2Products.SingleOrDefault(y => y.ProductID == x.ProductID) == null).ToList();
                cc.NumberOfProductsOnlyInCategory1 = cc.ProductsOnlyInCategory1.Count;

                cc.ProductsOnlyInCategory2 = new List<ProductPreview>();
                // The mirror case: products of list 2 whose ProductID is absent from list 1, with
                // the same uniqueness requirement on list 1.
                cc.ProductsOnlyInCategory2 = cc.Category2Products.Where(x => cc.Category1Products.SingleOrDefault(y => y.ProductID == x.ProductID) == null).ToList();
                cc.NumberOfProductsOnlyInCategory2 = cc.ProductsOnlyInCategory2.Count;

                cc.ProductsInBothCategories = new List<ProductPreview>();
                // Products of list 1 that also appear in list 2. For example, IDs {1, 2, 3} and
                // {2, 3, 4} give only-in-1 {1}, only-in-2 {4} and both {2, 3}.
                cc.ProductsInBothCategories = cc.Category1Products.Where(x => cc.Category2Products.SingleOrDefault(y => y.ProductID == x.ProductID) != null).ToList();
                cc.NumberOfProductsInBothCategories = cc.ProductsInBothCategories.Count;
            }

            // The full lists are dropped after use, so callers see only the derived lists and
            // counts.
            cc.Category1Products = null;
            cc.Category2Products = null;
        }


        /// <summary>
        /// Paged variant of getCategories that calls FetchCategoriesWithPagination with the same
        /// filters plus page size and index. The roots are built by
        /// ProcessFetchCategoriesWithPagination, which also records TotalItemsCount. Deeper levels
        /// are built by ProcessCategoriesDataSet.
        /// </summary>
        public List<Category> FetchCategoriesWithPagination(string languageCode, bool translations, bool deleted, int? customerID, bool customerCreatedCategories,
         int? existsOnWebshopCustomerID, int? childCustomerID, int? supplierID, bool productsWithoutWebshop, int? productsWithoutWebshopCustomerID, bool filterBatchProducts, bool noEmptyCategories, int? pageSize, int? pageIndex)
        {
            List<Category> categories = new List<Category>();
            DataSet ds = new DataSet();

            SqlConnection conn = OpenConnection();
            try
            {
                //Populate new DataSet with all data
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[FetchCategoriesWithPagination]";
                cmd.Parameters.Add(new SqlParameter("Deleted", deleted ? 1 : 0));
                if (languageCode != "all") cmd.Parameters.Add(new SqlParameter("LanguageCode", languageCode));
                if (customerID != null) cmd.Parameters.Add(new SqlParameter("CustomerID", customerID));
                cmd.Parameters.Add(new SqlParameter("customerCreatedCategories", customerCreatedCategories ? 1 : 0));
                if (existsOnWebshopCustomerID != null) cmd.Parameters.Add(new SqlParameter("ExistsOnWebshopCustomerID", existsOnWebshopCustomerID));
                if (childCustomerID != null) cmd.Parameters.Add(new SqlParameter("ChildCustomerID", childCustomerID));
                if (supplierID != null) cmd.Parameters.Add(new SqlParameter("SupplierID", supplierID));
                cmd.Parameters.Add(new SqlParameter("ProductsWithoutWebshop", productsWithoutWebshop ? 1 : 0));
                if (productsWithoutWebshopCustomerID != null) cmd.Parameters.Add(new SqlParameter("ProductsWithoutWebshopCustomerID", productsWithoutWebshopCustomerID));
                cmd.Parameters.Add(new SqlParameter("FilterBatchProducts", filterBatchProducts ? 1 : 0));
                cmd.Parameters.Add(new SqlParameter("Translations", translations ? 1 : 0));
                // Paging values are sent only when given; page size and index have no effect on
                // the in-memory tree building.
                if (pageSize != null) cmd.Parameters.Add(new SqlParameter("PageSize", pageSize));
                if (pageIndex != null) cmd.Parameters.Add(new SqlParameter("PageIndex", pageIndex));
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = cmd;
                adapter.TableMappings.Add("Table", "Categories");
                adapter.TableMappings.Add("Table1", "Webshops");
                adapter.TableMappings.Add("Table2", "Translations");
                adapter.Fill(ds);
                // Non-webshop mode; the root call is the only one that may promote orphaned rows
                // when both customer IDs are set.
                categories = ProcessFetchCategoriesWithPagination(ds, null, languageCode, translations, customerID, customerCreatedCategories, childCustomerID, noEmptyCategories, filterBatchProducts, false);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }

            return categories;
        }


        /// <summary>
        /// Builds the root level for the paged reader, following the same parent choice and orphan
        /// promotion as ProcessCategoriesDataSet. It differs in a few ways. ProductsCount is always
        /// taken from the row columns, even in webshop mode. TotalItemsCount is copied when the
        /// column exists. The Webshops check counts tables instead of testing for a null table.
        /// </summary>
        public List<Category> ProcessFetchCategoriesWithPagination(DataSet ds, int? parentID, string languageCode, bool translations, int? customerID,
            bool customerCreatedCategories, int? childCustomerID, bool noEmptyCategories, bool filterBatchProducts, bool isWebShop)
        {
            Category category;
            List<Category> allcategories = new List<Category>();
            foreach (DataRow row in ds.Tables["Categories"].Rows)
            {
                int? rowParentID = null;

                if (customerID != null && !customerCreatedCategories)
                {
                    rowParentID = row["WebShopParentID"] != DBNull.Value ? (int?)row["WebShopParentID"] : null;
                }
                else
                {
                    rowParentID = row["ParentID"] != DBNull.Value ? (int?)row["ParentID"] : null;
                }

                if (parentID == null && childCustomerID != null && customerID != null && rowParentID != null)
                {
                    if (ds.Tables["Categories"].Select(string.Format("CategoryID = {0}", rowParentID.Value)).Length == 0)
                    {
                        rowParentID = null;
                    }
                }

                if (rowParentID == parentID)
                {
                    // TotalItemsCount is set only at this level. Children built by
                    // ProcessCategoriesDataSet leave it at its default.
                    category = new Category
                    {
                        CategoryID = (int)row["CategoryID"],
                        Name = row["CategoryName"].ToString(),
                        ParentID = rowParentID,
                        IconURL = row["IconName"] == DBNull.Value ? null : ConfigurationManager.AppSettings["FilesURL40"] + "/CategoryImages/" + (string)row["IconName"],
                        ProductsCount = (int)row["ProductsMainCount"] + (int)row["ProductsSubcategoriesCount"],
                        TotalItemsCount = ds.Tables["Categories"].Columns.Contains("TotalItemsCount") ? (int)row["TotalItemsCount"] : 0
                    };
                    if (!isWebShop)
                    {
                        category.ProductsMainCount = (int)row["ProductsMainCount"];
                    }
                    
                    // Children come from ProcessCategoriesDataSet, so below the roots counts
                    // follow that method's webshop or non-webshop rules.
                    if (!isWebShop || parentID == null)
                        category.SubCategories = new Categories().ProcessCategoriesDataSet(ds, (int)row["CategoryID"], languageCode, translations, customerID,
                            customerCreatedCategories, null, noEmptyCategories, filterBatchProducts, isWebShop);

                    if (!isWebShop)
                    {
                        category.CustomerID = row["CustomerID"] == DBNull.Value ? (int?)null : (int)row["CustomerID"];
                        category.ImageName = row["ImageName"] == DBNull.Value ? null : row["ImageName"].ToString();
                        category.ImageURL = row["ImageName"] == DBNull.Value ? null : ConfigurationManager.AppSettings["FilesURL40"] + "/CategoryImages/" + (string)row["ImageName"];
                        category.IconName = row["IconName"] == DBNull.Value ? null : row["IconName"].ToString();
                        category.ExistsOnCustomerWebshop = row["ExistsOnCustomerWebshop"] != DBNull.Value ? ((int)row["ExistsOnCustomerWebshop"] > 0) : (bool?)null;
                        category.SupplierID = row["SupplierID"] == DBNull.Value ? (int?)null : (int)row["SupplierID"];
                        category.SupplierCategoryID = row["SupplierCategoryID"] == DBNull.Value ? null : row["SupplierCategoryID"].ToString();
                        category.isDeleted = (bool)row["isDeleted"];
                        // For example, a main count of 2, a subcategory count of 5 and a batch
                        // count of 1 give a ProductsCount of 8.
                        if (filterBatchProducts)
                        {
                            //Add nr of products that have batches
                            category.ProductsCount += (int)row["ProductsSubcategoriesBatchesCount"];
                        }
                    }


                    if (translations)
                    {
                        //Get Category translations
                        Translations translationData = new Translations();
                        category.Translations = translationData.ProcessDataRows(ds.Tables["Translations"].Select(string.Format("ObjectID = {0}", (int)row["CategoryID"])));
                    }

                    // With the reader's mappings, a second table can only be Webshops, so more
                    // than one table means that table exists.
                    if (ds.Tables.Count > 1)
                    {
                        Customers customers = new Customers();
                        category.Webshops = customers.ProcessCategoryDataRows(ds.Tables["Webshops"].Select(string.Format("CategoryID = {0}", (int)row["CategoryID"])));
                    }

                    if (ds.Tables["Translations"] != null && ds.Tables["Translations"].Rows.Count > 0)
                    {
                        category.Name = DTHelper.DTTranslations(ds, (int)row["CategoryID"], languageCode, "CategoryName");
                    }

                    //Return category only if it has products or noEmptyCategories is false
                    if (category.ProductsCount > 0 || !noEmptyCategories)
                    {
                        allcategories.Add(category);
                    }
                }
            }

            return allcategories;
        }

        /// <summary>
        /// Returns the rows of GetPackingInfo as a DataTable with no parameters and no
        /// post-processing.
        /// </summary>
        public DataTable GetPackingInfo()
        {
            DataTable dt = new DataTable();
            SqlConnection conn = OpenConnection();
            try
            {
                //Populate new DataSet with all data
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetPackingInfo]";

                // Fill leaves an already open connection open, so the connection is still closed
                // by CloseConnection below.
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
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
            return dt;
        }

        /// <summary>
        /// Writes one voucher category record through InsertVoucher_Category, sending only the
        /// properties that are non-null.
        /// </summary>
        public void InsertVoucherCategory(VoucherCategories respObj)
        {            
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[InsertVoucher_Category]";
                // Each property left null is omitted from the call instead of being sent as NULL.
                if(respObj.id != null) { cmd.Parameters.Add(new SqlParameter("id", respObj.id)); }
                if(respObj.external_id!= null) { cmd.Parameters.Add(new SqlParameter("external_id", respObj.external_id)); }
                if(respObj.parent_external_id != null) { cmd.Parameters.Add(new SqlParameter("parent_external_id", respObj.parent_external_id)); }
                if(respObj.url != null) { cmd.Parameters.Add(new SqlParameter("url", respObj.url)); }
                if(respObj.name != null) { cmd.Parameters.Add(new SqlParameter("name", respObj.name)); }
                if(respObj.description != null) { cmd.Parameters.Add(new SqlParameter("description", respObj.description)); }
                if(respObj.category_image != null) { cmd.Parameters.Add(new SqlParameter("category_image", respObj.category_image)); }
                if(respObj.category_thumbnail != null) { cmd.Parameters.Add(new SqlParameter("category_thumbnail", respObj.category_thumbnail)); }
                if(respObj.source != null) { cmd.Parameters.Add(new SqlParameter("source", respObj.source)); }
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }
        }

        /// <summary>
        /// Writes one brand record through InsertVoucher_Brand. id is always sent; the text values
        /// are sent only when non-null.
        /// </summary>
        public void InsertBrandCategory(int id, string brand_name, string type, string created)
        {
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[InsertVoucher_Brand]";
                cmd.Parameters.Add(new SqlParameter("id", id));
                if (brand_name != null) { cmd.Parameters.Add(new SqlParameter("brand_name", brand_name)); }
                if (type != null) { cmd.Parameters.Add(new SqlParameter("type", type)); }
                if (created != null) { cmd.Parameters.Add(new SqlParameter("created", created)); }
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }

        }

        /// <summary>
        /// Writes one voucher product record through InsertVoucher_Product, adding a parameter only
        /// for each non-null property. A few properties are sent under different parameter names.
        /// </summary>
        public void InsertVoucherProduct(VoucherProducts respObj)
        {
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[InsertVoucher_Product]";
                if(respObj.id != null) { cmd.Parameters.Add(new SqlParameter("id", respObj.id)); }
                if(respObj.external_product_id != null) { cmd.Parameters.Add(new SqlParameter("external_product_id", respObj.external_product_id)); }
                if(respObj.external_parent_product_id != null) { cmd.Parameters.Add(new SqlParameter("external_parent_product_id", respObj.external_parent_product_id)); }
                if(respObj.category != null) { cmd.Parameters.Add(new SqlParameter("category", respObj.category)); }
                if(respObj.sku != null) { cmd.Parameters.Add(new SqlParameter("sku", respObj.sku)); }
                if(respObj.name != null) { cmd.Parameters.Add(new SqlParameter("name", respObj.name)); }
                if(respObj.description != null) { cmd.Parameters.Add(new SqlParameter("description", respObj.description)); }
                if(respObj.TYPE != null) { cmd.Parameters.Add(new SqlParameter("TYPE", respObj.TYPE)); }
                if(respObj.brandName != null) { cmd.Parameters.Add(new SqlParameter("brandName", respObj.brandName)); }
                if(respObj.currency_code != null) { cmd.Parameters.Add(new SqlParameter("currency_code", respObj.currency_code)); }
                if(respObj.currency_symbol != null) { cmd.Parameters.Add(new SqlParameter("currency_symbol", respObj.currency_symbol)); }
                if(respObj.url != null) { cmd.Parameters.Add(new SqlParameter("url", respObj.url)); }
                if(respObj.minPrice != null) { cmd.Parameters.Add(new SqlParameter("minPrice", respObj.minPrice)); }
                if(respObj.maxPrice != null) { cmd.Parameters.Add(new SqlParameter("maxPrice", respObj.maxPrice)); }
                if(respObj.thumbnail != null) { cmd.Parameters.Add(new SqlParameter("thumbnail", respObj.thumbnail)); }
                if(respObj.mobile != null) { cmd.Parameters.Add(new SqlParameter("mobile", respObj.mobile)); }
                // The basee property is sent under the parameter name "base".
                if(respObj.basee != null) { cmd.Parameters.Add(new SqlParameter("base", respObj.basee)); }
                if(respObj.small != null) { cmd.Parameters.Add(new SqlParameter("small", respObj.small)); }
                // The tnc property is sent under the parameter name "expiry".
                if(respObj.tnc != null) { cmd.Parameters.Add(new SqlParameter("expiry", respObj.tnc)); }
                if(respObj.price!= null) { cmd.Parameters.Add(new SqlParameter("price", respObj.price)); }
                if(respObj.discount != null) { cmd.Parameters.Add(new SqlParameter("discount", respObj.discount)); }
                if(respObj.gst != null) { cmd.Parameters.Add(new SqlParameter("gst", respObj.gst)); }
                if(respObj.parent_brandName != null) { cmd.Parameters.Add(new SqlParameter("parent_brandName", respObj.parent_brandName)); }
                if(respObj.ProductID!=null) { cmd.Parameters.Add(new SqlParameter("ProductID", respObj.ProductID)); }
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }
            
        }

        /// <summary>
        /// Writes one brand-to-product link through InsertbrandproductMapping. id is always sent;
        /// the text IDs and created are sent only when non-null.
        /// </summary>
        public void InsertbrandproductMapping(int id, string brand_id, string product_id, string created)
        {
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[InsertbrandproductMapping]";
                cmd.Parameters.Add(new SqlParameter("id", id));
                if (brand_id != null) { cmd.Parameters.Add(new SqlParameter("brand_id", brand_id)); }
                if (product_id != null) { cmd.Parameters.Add(new SqlParameter("product_id", product_id)); }
                if (created != null) { cmd.Parameters.Add(new SqlParameter("created", created)); }
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }
        }
        /// <summary>
        /// Writes one category-to-product link through InsertCategoryProductMapping, with the same
        /// null handling as the brand mapping.
        /// </summary>
        public void InsertCategoryProductMapping(int id, string category_id, string product_id, string created)
        {
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[InsertCategoryProductMapping]";
                cmd.Parameters.Add(new SqlParameter("id", id));
                if (category_id != null) { cmd.Parameters.Add(new SqlParameter("category_id", category_id)); }
                if (product_id != null) { cmd.Parameters.Add(new SqlParameter("product_id", product_id)); }
                if (created != null) { cmd.Parameters.Add(new SqlParameter("created", created)); }
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }

        }

        /// <summary>
        /// Returns the rows of GetVoucherCategoryList as a DataTable.
        /// </summary>
        public DataTable GetVoucherCategoryList()
        {
            DataTable dt = new DataTable();
            SqlConnection conn = OpenConnection();
            try
            {
                //Populate new DataSet with all data
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetVoucherCategoryList]";

                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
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
            return dt;
        }

        /// <summary>
        /// Returns the rows of GetBrandCategoryList; the method name and the procedure name differ.
        /// </summary>
        public DataTable GetVoucherBrandList()
        {
            DataTable dt = new DataTable();
            SqlConnection conn = OpenConnection();
            try
            {
                //Populate new DataSet with all data
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetBrandCategoryList]";

                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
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
            return dt;
        }
        /// <summary>
        /// Returns the rows of GetVoucherProductList as a DataTable.
        /// </summary>
        public DataTable GetVoucherProductList()
        {
            DataTable dt = new DataTable();
            SqlConnection conn = OpenConnection();
            try
            {
                //Populate new DataSet with all data
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetVoucherProductList]";

                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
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
            return dt;
        }

        /// <summary>
        /// Returns the rows of GetProductCategoryList. A null category_id leaves the filter off.
        /// </summary>
        public DataTable GetCategoryProductMappingList(string category_id)
        {
            DataTable dt = new DataTable();
            SqlConnection conn = OpenConnection();
            try
            {
                //Populate new DataSet with all data
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetProductCategoryList]";

                if (category_id != null) { cmd.Parameters.Add(new SqlParameter("category_id", category_id)); }
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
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
            return dt;
        }

        /// <summary>
        /// Returns the rows of GetBrandProductMappingList. A null Brand_id leaves the filter off.
        /// </summary>
        public DataTable GetBrandProductMappingList(string Brand_id)
        {
            DataTable dt = new DataTable();
            SqlConnection conn = OpenConnection();
            try
            {
                //Populate new DataSet with all data
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetBrandProductMappingList]";

                if (Brand_id != null) { cmd.Parameters.Add(new SqlParameter("Brand_id", Brand_id)); }
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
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
            return dt;
        }

        /// <summary>
        /// Returns the rows of GetCountryName as a DataTable.
        /// </summary>
        public DataTable GetCountryName()
        {
            DataTable dt = new DataTable();
            SqlConnection conn = OpenConnection();
            try
            {
                //Populate new DataSet with all data
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetCountryName]";

                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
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
            return dt;
        }


        /// <summary>
        /// Reads a single scalar from GetVoucherPrice for the user and returns it as an int. It
        /// returns 0 when no row, a NULL or a non-integer value comes back. The Userid parameter is
        /// added even when null.
        /// </summary>
        public int GetVoucherPrice(int? Userid)
        {
            int voucherprice = 0;
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetVoucherPrice]";
                cmd.Parameters.Add(new SqlParameter("Userid", Userid));
                object result = cmd.ExecuteScalar();

                // TryParse on the text form of the scalar. "250" gives 250. A NULL gives "" and
                // "19.99" does not parse, so both give 0, because a failed TryParse also writes 0
                // to voucherprice.
                if (result != null && int.TryParse(result.ToString(), out voucherprice))
                {
                    // voucherprice contains the integer value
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
            return voucherprice;
        }
        /// <summary>
        /// Returns the rows of GetOrderedDetails for one order ID; the method name and the
        /// procedure name differ.
        /// </summary>
        public DataTable GetOrderDetails(int OrderId)
        {
            DataTable dt = new DataTable();
            SqlConnection conn = OpenConnection();
            try
            {
                //Populate new DataSet with all data
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetOrderedDetails]";
                cmd.Parameters.Add(new SqlParameter("OrderId", OrderId));

                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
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
            return dt;
        }

        /// <summary>
        /// Stores text for an order through InsertOrderResponse. OrderId is always sent, while
        /// Responses and Request are sent only when non-null.
        /// </summary>
        public void InsertOrderResponse(int OrderId, string Responses,string Request)
        {
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[InsertOrderResponse]";
                cmd.Parameters.Add(new SqlParameter("OrderId", OrderId));
                if (Responses != null) { cmd.Parameters.Add(new SqlParameter("Responses", Responses)); }
                if (Request != null) { cmd.Parameters.Add(new SqlParameter("Request", Request)); }
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }
        }

        /// <summary>
        /// Stores the gift receiver details through InsertGiftingDetails, sending each field only
        /// when it is non-null.
        /// </summary>
        public void InsertGiftingDetails(GiftingRequest ObjGiftingRequest)
        {
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[InsertGiftingDetails]";
                if (ObjGiftingRequest.ReceiverName != null) { cmd.Parameters.Add(new SqlParameter("ReceiverName", ObjGiftingRequest.ReceiverName)); }
                if (ObjGiftingRequest.ReceiverEmail != null) { cmd.Parameters.Add(new SqlParameter("ReceiverEmail", ObjGiftingRequest.ReceiverEmail)); }
                if (ObjGiftingRequest.Message != null) { cmd.Parameters.Add(new SqlParameter("Message", ObjGiftingRequest.Message)); }
                if (ObjGiftingRequest.mobile != null) { cmd.Parameters.Add(new SqlParameter("mobile", ObjGiftingRequest.mobile)); }
                // ShoppingCartID is likewise left off when null.
                if (ObjGiftingRequest.ShoppingCartID != null) { cmd.Parameters.Add(new SqlParameter("ShoppingCartID", ObjGiftingRequest.ShoppingCartID)); }

                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CloseConnection(conn);
            }
        }

        /// <summary>
        /// Returns the rows of GetGiftingDetails for one shopping cart ID as a DataTable.
        /// </summary>
        public DataTable GetGiftingDetails(int ShoppingCartID)
        {
            DataTable dt = new DataTable();
            SqlConnection conn = OpenConnection();
            try
            {
                //Populate new DataSet with all data
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetGiftingDetails]";
                cmd.Parameters.Add(new SqlParameter("ShoppingCartID", ShoppingCartID));

                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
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
            return dt;
        }
    }
}
