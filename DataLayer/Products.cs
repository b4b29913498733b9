/*
 * Runs product stored procedures, each over its own connection from BaseClass: OpenConnection
 * before the command and CloseConnection in a finally block, so the connection is released even
 * when the command throws. Three lookups turn a name or a manual product number into an ID, or
 * return the next manual number, and give 0 or an empty string when there is no result.
 * createProduct sends a Product's scalar fields as parameters and its translations, price tiers,
 * categories and customers as table-valued parameters, then reads the new product ID from an
 * output parameter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Models;

namespace DataLayer
{
    /// <summary>
    /// Holds no fields, so no state carries over from one call to the next and the methods can be
    /// called in any order.
    /// </summary>
    public class Products : BaseClass
    {
        /// <summary>
        /// Looks up an ID by name: Key C is a currency code, U a product unit, UI a user of the
        /// customer, CI a category of the customer. 0 when nothing matches.
        /// </summary>
        public int GetIdforValues(string name, string key, int customerID)
        {
            int returnValue = 0;
            // Opened before the try block: if opening fails there is nothing to close, and the
            // finally block only runs once a connection exists.
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetIdforValues]";
                cmd.Parameters.Add(new SqlParameter("Name", name));
                cmd.Parameters.Add(new SqlParameter("Key", key));
                cmd.Parameters.Add(new SqlParameter("CustomerID", customerID));
                // The name is only a label. With ReturnValue direction, SqlClient fills this
                // parameter with the procedure's RETURN status, which SQL Server always keeps as
                // an int.
                SqlParameter paramResult = cmd.Parameters.Add("@ReturnVal", SqlDbType.Int);
                paramResult.Direction = ParameterDirection.ReturnValue;
                // No result set is read, and the return value can be read only once execution has
                // finished.
                cmd.ExecuteNonQuery();
                // The value is unboxed straight to int. A procedure that ends without an explicit
                // RETURN yields 0.
                returnValue = (int)paramResult.Value;
            }
            finally
            {
                // Runs both on success and when the command throws.
                CloseConnection(conn);
            }
            return returnValue;
        }

        /// <summary>
        /// The next free manual product number, or "" when none can be given.
        /// </summary>
        public string GetProductIDManual()
        {
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetProductIDManual]";
                // ExecuteScalar yields the first column of the first row. It gives null when there
                // is no row and DBNull.Value when that cell is NULL.
                object result = cmd.ExecuteScalar();
                // Both no-result cases become "", so callers test for an empty string. Any other
                // value, numeric or text, goes through ToString.
                return result == null || result == DBNull.Value ? "" : result.ToString();
            }
            finally
            {
                CloseConnection(conn);
            }
        }

        public int GetProductID(string productIdManual)
        {
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetProductID]";
                cmd.Parameters.Add(new SqlParameter("ProductIdManual", productIdManual));
                object result = cmd.ExecuteScalar();
                // This cast unboxes, so the first column must be a SQL int; a bigint or text value
                // would throw InvalidCastException. When there is no row, or the cell is NULL, the
                // method returns 0.
                return result == null || result == DBNull.Value ? 0 : (int)result;
            }
            finally
            {
                CloseConnection(conn);
            }
        }

        public int? createProduct(Product product)
        {
            // Stays null if the procedure leaves the output parameter NULL.
            int? productID = null;
            SqlConnection conn = OpenConnection();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[CreateProduct]";
                cmd.Parameters.Add(new SqlParameter("SupplierID", product.SupplierID));
                cmd.Parameters.Add(new SqlParameter("ProductIdManual", product.ProductIdManual));
                // EmptyString2DBNull turns both null and "" into DBNull, so these optional text
                // columns receive NULL rather than an empty string.
                cmd.Parameters.Add(new SqlParameter("UndersupplierProductID", Utils.EmptyString2DBNull(product.UndersupplierProductID)));
                cmd.Parameters.Add(new SqlParameter("VisibleOnLinkNetwork", product.VisibleOnLinkNetwork));
                cmd.Parameters.Add(new SqlParameter("MinimumOrder", product.MinimumOrder));
                cmd.Parameters.Add(new SqlParameter("CurrencyID", product.CurrencyID));
                cmd.Parameters.Add(new SqlParameter("ProductUnitID", product.ProductUnitID));
                cmd.Parameters.Add(new SqlParameter("MRP", product.MRP));
                cmd.Parameters.Add(new SqlParameter("HSCode", Utils.EmptyString2DBNull(product.HSCode)));
                cmd.Parameters.Add(new SqlParameter("CountryOfOrigin", Utils.EmptyString2DBNull(product.CountryOfOrigin)));
                cmd.Parameters.Add(new SqlParameter("ImageName", Utils.EmptyString2DBNull(product.ImageName)));
                cmd.Parameters.Add(new SqlParameter("CreatedByUserID", product.CreatedByUserID));
                cmd.Parameters.Add(new SqlParameter("CreatedByCustomerID", product.CreatedByCustomerID));
                cmd.Parameters.Add(new SqlParameter("isDeleted", product.isDeleted));

                // The columns are added without a type, so they are string columns and every value
                // is stored as its string form for SQL Server to convert. Table-valued parameter
                // columns are matched by position, so the order of these Add calls must match the
                // table type.
                DataTable tvpt = new DataTable("Translations");
                tvpt.Columns.Add("LanguageCode");
                tvpt.Columns.Add("PropertyName");
                tvpt.Columns.Add("PropertyValue");
                // A null Translations list throws here, while an empty list sends an empty table.
                // The same holds for the other three lists below.
                foreach (Translation translation in product.Translations)
                {
                    tvpt.Rows.Add(translation.LanguageCode, translation.PropertyName, Utils.EmptyString2DBNull(translation.PropertyValue));
                }
                // Setting Structured marks the DataTable as a table-valued parameter.
                cmd.Parameters.AddWithValue("TranslationsTableParameter", tvpt).SqlDbType = SqlDbType.Structured;

                DataTable tvpp = new DataTable("ProductPrices");
                tvpp.Columns.Add("MinimumQuantity");
                tvpp.Columns.Add("MaximumQuantity");
                tvpp.Columns.Add("Price");
                tvpp.Columns.Add("isFixedPrice");
                foreach (ProductPrice price in product.ProductPrices)
                {
                    // The flag goes in as 1 or 0; for example, true is stored as "1" in the string
                    // column.
                    tvpp.Rows.Add(price.MinimumQuantity, price.MaximumQuantity, price.Price, price.isFixedPrice ? 1 : 0);
                }
                cmd.Parameters.AddWithValue("ProductPricesTableParameter", tvpp).SqlDbType = SqlDbType.Structured;

                // One table carries two kinds of rows: category links that hold both IDs, and
                // customer links whose CategoryID is left empty.
                DataTable tvpc = new DataTable("ProductCategories");
                tvpc.Columns.Add("CustomerID");
                tvpc.Columns.Add("CategoryID");
                foreach (Product_Category productCategory in product.ProductCategories)
                {
                    // CustomerID is an int?, so a null here adds a row with no customer.
                    tvpc.Rows.Add(productCategory.CustomerID, productCategory.CategoryID);
                }
                foreach (Customer_Product productCustomer in product.ProductCustomers)
                {
                    // CategoryID is left empty. Category rows above always carry one, because
                    // Product_Category.CategoryID is a non-nullable int.
                    tvpc.Rows.Add(productCustomer.CustomerID, null);
                }
                cmd.Parameters.AddWithValue("ProductCustomersTableParameter", tvpc).SqlDbType = SqlDbType.Structured;

                SqlParameter paramProductID = cmd.Parameters.Add(new SqlParameter("ProductID", SqlDbType.Int));
                paramProductID.Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();
                // For example, if the procedure sets ProductID to 57 the method returns 57, and if
                // it leaves the parameter NULL the method returns null.
                productID = Convert.IsDBNull(paramProductID.Value) ? null : (int?)paramProductID.Value;
            }
            finally
            {
                CloseConnection(conn);
            }
            return productID;
        }
    }
}
