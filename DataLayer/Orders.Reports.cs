/*
 * Runs stored procedures for order, fulfillment, campaign, user and MIS reporting, and hands the
 * result rows back to the caller, plus two fulfillment procedures that record an upload line or
 * read a batch number. Every method follows the same steps: open a connection through the base
 * class, build a stored-procedure command on it, add named parameters, then either fill a
 * DataTable through a SqlDataAdapter or execute the command directly. The connection is closed in
 * a finally block, so it is released on success and on failure alike. Most methods use the default
 * connection, while the upload, insert and batch-number methods ask OpenConnection for
 * "Fulfillment". Database errors are replaced by a new Exception with a fixed message, sometimes
 * with the original message appended; GetBatchNo alone rethrows the caught exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Models;


namespace DataLayer
{
    public partial class Orders : BaseClass
    {
        /// <summary>
        /// Returns the rows of GetOrderDetails filtered by language, customer, order and placement
        /// range. A null nullable argument becomes a parameter whose Value is null, which ADO.NET
        /// treats as not supplied, so the procedure uses its declared default for it or fails if it
        /// declares none. Unlike the report methods further down, the dates are sent as DateTime
        /// values rather than formatted text, so their time part reaches the procedure.
        /// </summary>
        public DataTable GetOrderDetails(string languageCode, int? customerId, int? OrderID, DateTime? orderPlacedFromDate, DateTime? orderPlacedToDate)
        {
            // OpenConnection is called outside the try, so if opening fails the exception reaches
            // the caller unwrapped and CloseConnection is never reached.
            SqlConnection conn = OpenConnection();
           DataTable objdt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetOrderDetails]";
                cmd.Parameters.Add(new SqlParameter("LanguageCode", languageCode));
                cmd.Parameters.Add(new SqlParameter("CustomerID", customerId));
                cmd.Parameters.Add(new SqlParameter("OrderID", OrderID));
                cmd.Parameters.Add(new SqlParameter("OrderPlacedFromDate", orderPlacedFromDate));
                cmd.Parameters.Add(new SqlParameter("OrderPlacedToDate", orderPlacedToDate));

                // The adapter reuses the command and its already open connection; Fill leaves an
                // open connection open, so closing stays with the finally block.
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.TableMappings.Add("Table", "OrderDetailss");
                // Fill(DataTable) loads only the first result set the procedure returns and
                // creates the table's columns from it, so an empty result gives a table with zero
                // rows rather than null.
                da.Fill(objdt);
            }
            catch (Exception)
            {
                // The original exception is dropped here, so callers see only this message, with
                // no inner exception and no SQL error detail.
                throw new Exception("An error occurred while retrieving the order details");
            }
            finally
            {
                CloseConnection(conn);
            }

            return objdt;
        }

        /// <summary>
        /// Returns fulfillment rows for one order from GetOrderFulFillment_New. OrderID is a plain
        /// int, so a value is always sent and the procedure cannot fall back to a default the way
        /// it can for the nullable filters.
        /// </summary>
        public DataTable GetOrderDetailsFulFillment(int OrderID)
        {
            SqlConnection conn = OpenConnection();
            DataTable objdt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetOrderFulFillment_New]";
                cmd.Parameters.Add(new SqlParameter("OrderID", OrderID));
               
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.TableMappings.Add("Table", "OrderDetailss");
                da.Fill(objdt);
            }
            catch (Exception ex)
            {
                // The database message is appended directly after the fixed text, so the caller's
                // Message carries both.
                throw new Exception("An error occurred while retrieving the order details" + ex.Message.ToString());
            }
            finally
            {
                CloseConnection(conn);
            }

            return objdt;
        }

        /// <summary>
        /// Same steps as GetOrderDetailsFulFillment, but reads the order's digital-product rows
        /// from GetOrderDigitalProducts.
        /// </summary>
        public DataTable GetOrderDetailsDigitalProduct(int OrderID)
        {
            SqlConnection conn = OpenConnection();
            DataTable objdt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetOrderDigitalProducts]";
                cmd.Parameters.Add(new SqlParameter("OrderID", OrderID));

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.TableMappings.Add("Table", "OrderDetailss");
                da.Fill(objdt);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred GetOrderDetailsFulFillment while retrieving the order details" + ex.Message.ToString());
            }
            finally
            {
                CloseConnection(conn);
            }

            return objdt;
        }
        /// <summary>
        /// Passes the upload's company, user and file details from the request to
        /// GetTrackUploaddetails on the Fulfillment connection. A null request throws
        /// NullReferenceException while the parameters are built, and the catch turns that into the
        /// generic exception.
        /// </summary>
        public DataSet GetUploadFiledetails(TrackUploadRequest objTrackUploadRequest)
        {         
            DataSet ds = new DataSet();
            SqlConnection conn = OpenConnection("Fulfillment");
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetTrackUploaddetails]";
                // Any null string property on the request is sent as not supplied, so the
                // procedure's default applies to it.
                cmd.Parameters.Add(new SqlParameter("CompanyName", objTrackUploadRequest.CompanyName));
                cmd.Parameters.Add(new SqlParameter("UserID", objTrackUploadRequest.UserID));
                cmd.Parameters.Add(new SqlParameter("UserName", objTrackUploadRequest.UserName));
                cmd.Parameters.Add(new SqlParameter("FileName", objTrackUploadRequest.FileName));
                cmd.Parameters.Add(new SqlParameter("Filepath", objTrackUploadRequest.Filepath));

                // ExecuteNonQuery returns only an affected-row count, which is discarded here; the
                // DataSet created above is what the method returns.
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred GetUploadFiledetails while retrieving the order details" + ex.Message.ToString());
            }
            finally
            {
                CloseConnection(conn);
            }

            return ds;
        }
        /// <summary>
        /// Sends one uploaded fulfillment line to InsertOrderUploadRequestdetails and returns the
        /// integer in the first column of the first row the procedure selects. Each request
        /// property is passed under a parameter of the same name, including BatchNo, which is sent
        /// as given; GetBatchNo below is the method in this class that reads a batch number from
        /// the Fulfillment database.
        /// </summary>
        public int InsertFulfillmentOrders(FullfillmentOrderRequest ObjFullfillmentOrderRequest)
        {
            int ID = 0;
            // This connection is opened with the "Fulfillment" argument, as in the upload and
            // batch-number methods, not with the default used by the report methods.
            SqlConnection conn = OpenConnection("Fulfillment");

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[InsertOrderUploadRequestdetails]";
                cmd.Parameters.Add(new SqlParameter("Trn_Id", ObjFullfillmentOrderRequest.Trn_Id));
                cmd.Parameters.Add(new SqlParameter("ProductId", ObjFullfillmentOrderRequest.ProductId));
                cmd.Parameters.Add(new SqlParameter("CategoryID", ObjFullfillmentOrderRequest.CategoryID));
                cmd.Parameters.Add(new SqlParameter("CustomerID", ObjFullfillmentOrderRequest.CustomerID));
                cmd.Parameters.Add(new SqlParameter("OrderNo", ObjFullfillmentOrderRequest.OrderNo));
                cmd.Parameters.Add(new SqlParameter("RequestNo", ObjFullfillmentOrderRequest.RequestNo));
                cmd.Parameters.Add(new SqlParameter("PurchaseOrderNumber", ObjFullfillmentOrderRequest.PurchaseOrderNumber));
                cmd.Parameters.Add(new SqlParameter("Email", ObjFullfillmentOrderRequest.Email));
                cmd.Parameters.Add(new SqlParameter("Mobile", ObjFullfillmentOrderRequest.Mobile));
                cmd.Parameters.Add(new SqlParameter("AddressFullName", ObjFullfillmentOrderRequest.AddressFullName));
                cmd.Parameters.Add(new SqlParameter("AddressContactNo", ObjFullfillmentOrderRequest.AddressContactNo));
                cmd.Parameters.Add(new SqlParameter("Address1", ObjFullfillmentOrderRequest.Address1));
                cmd.Parameters.Add(new SqlParameter("Address2", ObjFullfillmentOrderRequest.Address2));
                cmd.Parameters.Add(new SqlParameter("Add3", ObjFullfillmentOrderRequest.Add3));
                cmd.Parameters.Add(new SqlParameter("Landmark", ObjFullfillmentOrderRequest.Landmark));
                cmd.Parameters.Add(new SqlParameter("City", ObjFullfillmentOrderRequest.City));
                cmd.Parameters.Add(new SqlParameter("State", ObjFullfillmentOrderRequest.State));
                cmd.Parameters.Add(new SqlParameter("Pincode", ObjFullfillmentOrderRequest.Pincode));
                cmd.Parameters.Add(new SqlParameter("TNI", ObjFullfillmentOrderRequest.TNI));
                cmd.Parameters.Add(new SqlParameter("ItemCode", ObjFullfillmentOrderRequest.ItemCode));
                cmd.Parameters.Add(new SqlParameter("ItemName", ObjFullfillmentOrderRequest.ItemName));
                cmd.Parameters.Add(new SqlParameter("Quantity", ObjFullfillmentOrderRequest.Quantity));
                cmd.Parameters.Add(new SqlParameter("UnitNetPrice", ObjFullfillmentOrderRequest.UnitNetPrice));
                cmd.Parameters.Add(new SqlParameter("UnitNetShippingPrice", ObjFullfillmentOrderRequest.UnitNetShippingPrice));
                cmd.Parameters.Add(new SqlParameter("Po_Amt", ObjFullfillmentOrderRequest.Po_Amt));
                cmd.Parameters.Add(new SqlParameter("Cust_Shp", ObjFullfillmentOrderRequest.Cust_Shp));
                cmd.Parameters.Add(new SqlParameter("UnitMaxRetailPrice", ObjFullfillmentOrderRequest.UnitMaxRetailPrice));
                cmd.Parameters.Add(new SqlParameter("TotalRetailPriceIncludingTaxes", ObjFullfillmentOrderRequest.TotalRetailPriceIncludingTaxes));
                cmd.Parameters.Add(new SqlParameter("Cust_Price", ObjFullfillmentOrderRequest.Cust_Price));
                cmd.Parameters.Add(new SqlParameter("OrderDate", ObjFullfillmentOrderRequest.OrderDate));
                cmd.Parameters.Add(new SqlParameter("UserID", ObjFullfillmentOrderRequest.UserID));
                cmd.Parameters.Add(new SqlParameter("BatchNo", ObjFullfillmentOrderRequest.BatchNo));

                // ExecuteScalar gives null when no row is selected, and Convert.ToInt32 turns that
                // into 0; a DBNull cell raises InvalidCastException and a value beyond the int
                // range raises OverflowException, both replaced by the generic message below. A
                // decimal result such as 41 converts to 41.
                ID = Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (Exception)
            {
                throw new Exception("An error occurred while retrieving the order details");
            }
            finally
            {
                CloseConnection(conn);
            }

            return ID;
        }
        /// <summary>
        /// Reads a single batch number from GetBatchNo on the Fulfillment connection; the command
        /// takes no parameters.
        /// </summary>
        public int GetBatchNo()
        {
            int batchNo = 0;
            SqlConnection conn = OpenConnection("Fulfillment");

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetBatchNo]";
                // As in InsertFulfillmentOrders, an empty result converts to 0, while a DBNull
                // cell throws.
                batchNo = Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (Exception ex)
            {
                // Rethrows the caught exception itself rather than wrapping it, so callers receive
                // the original exception type; the finally block closes the connection before the
                // exception leaves the method.
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return batchNo;
        }

        /// <summary>
        /// Returns the rows of GetUserCampaignOrderDetails for a campaign, domain, user and client
        /// within an optional date range.
        /// </summary>
        public DataTable GetUserCampaignOrderDetails(DateTime? FromDate, DateTime? ToDate, int? CampaignID, string DomainName, string UserName,string ClientName)
        {
            SqlConnection conn = OpenConnection();
            DataTable objdt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetUserCampaignOrderDetails]";
                // Each date is sent as text of the form year-month-day, with month and day padded
                // to two digits, so month 3 and day 7 become "03" and "07"; the time of day is
                // dropped. A date with no value leaves its parameter off entirely, so the
                // procedure's own default applies.
                if (FromDate.HasValue)
                    cmd.Parameters.Add(new SqlParameter("FromDate", FromDate.Value.Year.ToString() + "-" + FromDate.Value.Month.ToString("d2") + "-" + FromDate.Value.Day.ToString("00")));
                if (ToDate.HasValue)
                cmd.Parameters.Add(new SqlParameter("ToDate", ToDate.Value.Year.ToString() + "-" + ToDate.Value.Month.ToString("d2") + "-" + ToDate.Value.Day.ToString("00")));
                // Null CampaignID or string arguments are added with a null Value and count as not
                // supplied, like the missing dates.
                cmd.Parameters.Add(new SqlParameter("CampaignID", CampaignID));
                cmd.Parameters.Add(new SqlParameter("DomainName", DomainName));
                cmd.Parameters.Add(new SqlParameter("UserName", UserName));
                cmd.Parameters.Add(new SqlParameter("ClientName", ClientName));
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.TableMappings.Add("Table", "OrderDetailss");
                da.Fill(objdt);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred GetUserCampaignOrderDetails while retrieving the order details" + ex.Message.ToString());
            }
            finally
            {
                CloseConnection(conn);
            }

            return objdt;
        }

        /// <summary>
        /// Takes the same filters as GetUserCampaignOrderDetails plus UserID and reads
        /// GetUserActivityDetails.
        /// </summary>
        public DataTable GetUserActivityReport(DateTime? FromDate, DateTime? ToDate, int? CampaignID, string DomainName, string UserName, string ClientName,int? UserID)
        {
            SqlConnection conn = OpenConnection();
            DataTable objdt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetUserActivityDetails]";
                // With both dates null only five parameters are added: CampaignID, DomainName,
                // UserName, ClientName and UserID.
                if (FromDate.HasValue)
                    cmd.Parameters.Add(new SqlParameter("FromDate", FromDate.Value.Year.ToString() + "-" + FromDate.Value.Month.ToString("d2") + "-" + FromDate.Value.Day.ToString("00")));
                if (ToDate.HasValue)
                    cmd.Parameters.Add(new SqlParameter("ToDate", ToDate.Value.Year.ToString() + "-" + ToDate.Value.Month.ToString("d2") + "-" + ToDate.Value.Day.ToString("00")));
                cmd.Parameters.Add(new SqlParameter("CampaignID", CampaignID));
                cmd.Parameters.Add(new SqlParameter("DomainName", DomainName));
                cmd.Parameters.Add(new SqlParameter("UserName", UserName));
                cmd.Parameters.Add(new SqlParameter("ClientName", ClientName));
                cmd.Parameters.Add(new SqlParameter("UserID", UserID));
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.TableMappings.Add("Table", "OrderDetailss");
                da.Fill(objdt);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred GetUserCampaignOrderDetails while retrieving the order details" + ex.Message.ToString());
            }
            finally
            {
                CloseConnection(conn);
            }

            return objdt;
        }
        /// <summary>
        /// Takes the same seven arguments as GetUserActivityReport and adds them in the same order,
        /// but reads GetUserCampaignReport.
        /// </summary>
        public DataTable GetUserCampaignReport(DateTime? FromDate, DateTime? ToDate, int? CampaignID, string DomainName, string UserName, string ClientName, int? UserID)
        {
            SqlConnection conn = OpenConnection();
            DataTable objdt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetUserCampaignReport]";
                // Year.ToString() is not padded, so only month and day get leading zeros; "d2" and
                // "00" give the same two-digit result.
                if (FromDate.HasValue)
                    cmd.Parameters.Add(new SqlParameter("FromDate", FromDate.Value.Year.ToString() + "-" + FromDate.Value.Month.ToString("d2") + "-" + FromDate.Value.Day.ToString("00")));
                if (ToDate.HasValue)
                    cmd.Parameters.Add(new SqlParameter("ToDate", ToDate.Value.Year.ToString() + "-" + ToDate.Value.Month.ToString("d2") + "-" + ToDate.Value.Day.ToString("00")));
                cmd.Parameters.Add(new SqlParameter("CampaignID", CampaignID));
                cmd.Parameters.Add(new SqlParameter("DomainName", DomainName));
                cmd.Parameters.Add(new SqlParameter("UserName", UserName));
                cmd.Parameters.Add(new SqlParameter("ClientName", ClientName));
                cmd.Parameters.Add(new SqlParameter("UserID", UserID));
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.TableMappings.Add("Table", "OrderDetailss");
                da.Fill(objdt);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred GetUserCampaignReport while retrieving the order details" + ex.Message.ToString());
            }
            finally
            {
                CloseConnection(conn);
            }

            return objdt;
        }

        /// <summary>
        /// Reads budget rows for a campaign and domain; this report has no date filter.
        /// </summary>
        public DataTable GetBudgetReport(int? CampaignID, string DomainName)
        {
            SqlConnection conn = OpenConnection();
            DataTable objdt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetBudgetReport]";                
                // A null CampaignID or DomainName is sent as not supplied, leaving that filter to
                // the procedure's default.
                cmd.Parameters.Add(new SqlParameter("CampaignID", CampaignID));
                cmd.Parameters.Add(new SqlParameter("DomainName", DomainName));
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.TableMappings.Add("Table", "OrderDetailss");
                da.Fill(objdt);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred GetBudgetReport while retrieving the order details" + ex.Message.ToString());
            }
            finally
            {
                CloseConnection(conn);
            }

            return objdt;
        }

        /// <summary>
        /// Uses the same two parameters and result handling as GetBudgetReport, reading
        /// GetCampaignUsageReport.
        /// </summary>
        public DataTable GetCampaignUsageReport(int? CampaignID, string DomainName)
        {
            SqlConnection conn = OpenConnection();
            DataTable objdt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetCampaignUsageReport]";
                cmd.Parameters.Add(new SqlParameter("CampaignID", CampaignID));
                cmd.Parameters.Add(new SqlParameter("DomainName", DomainName));
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.TableMappings.Add("Table", "OrderDetailss");
                da.Fill(objdt);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred GetUserCampaignReport while retrieving the order details" + ex.Message.ToString());
            }
            finally
            {
                CloseConnection(conn);
            }

            return objdt;
        }

        /// <summary>
        /// Argument order differs from the other user reports: CustomerName comes before UserName
        /// here, while GetUserCampaignOrderDetails takes UserName before ClientName, so callers
        /// must follow this signature.
        /// </summary>
        public DataTable GetUserManagementReport(DateTime? FromDate, DateTime? ToDate, int? CampaignID, string DomainName, string CustomerName,string UserName)
        {
            SqlConnection conn = OpenConnection();
            DataTable objdt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetUserManagementReport]";
                if (FromDate.HasValue)
                    cmd.Parameters.Add(new SqlParameter("FromDate", FromDate.Value.Year.ToString() + "-" + FromDate.Value.Month.ToString("d2") + "-" + FromDate.Value.Day.ToString("00")));
                if (ToDate.HasValue)
                    cmd.Parameters.Add(new SqlParameter("ToDate", ToDate.Value.Year.ToString() + "-" + ToDate.Value.Month.ToString("d2") + "-" + ToDate.Value.Day.ToString("00")));
                cmd.Parameters.Add(new SqlParameter("CampaignID", CampaignID));
                cmd.Parameters.Add(new SqlParameter("DomainName", DomainName));
                // The procedure receives the customer name under its ClientName parameter.
                cmd.Parameters.Add(new SqlParameter("ClientName", CustomerName));
                cmd.Parameters.Add(new SqlParameter("UserName", UserName));
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.TableMappings.Add("Table", "OrderDetailss");
                da.Fill(objdt);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred GetUserManagementReport while retrieving the order details" + ex.Message.ToString());
            }
            finally
            {
                CloseConnection(conn);
            }

            return objdt;
        }

        /// <summary>
        /// Returns fulfilment rows between two optional dates, filtered by a delivery status
        /// string.
        /// </summary>
        public DataTable GetOrderFulfilment(DateTime? FromDate, DateTime? ToDate,string DeliveryStatus)
        {
            SqlConnection conn = OpenConnection();
            DataTable objdt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetOrderFulfilment]";
                if (FromDate.HasValue)
                    cmd.Parameters.Add(new SqlParameter("FromDate", FromDate.Value.Year.ToString() + "-" + FromDate.Value.Month.ToString("d2") + "-" + FromDate.Value.Day.ToString("00")));
                if (ToDate.HasValue)
                    cmd.Parameters.Add(new SqlParameter("ToDate", ToDate.Value.Year.ToString() + "-" + ToDate.Value.Month.ToString("d2") + "-" + ToDate.Value.Day.ToString("00")));
                // DeliveryStatus is always added; a null string counts as not supplied.
                cmd.Parameters.Add(new SqlParameter("DeliveryStatus", DeliveryStatus));
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.TableMappings.Add("Table", "OrderDetailss");
                da.Fill(objdt);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred GetUserManagementReport while retrieving the order details" + ex.Message.ToString());
            }
            finally
            {
                CloseConnection(conn);
            }

            return objdt;
        }

        /// <summary>
        /// Returns activity detail rows for one order number; a null OrderNo is sent as not
        /// supplied.
        /// </summary>
        public DataTable GetActivityOrderDetails(int? OrderNo)
        {
            SqlConnection conn = OpenConnection();
            DataTable objdt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetActivityOrderDetails]";
                cmd.Parameters.Add(new SqlParameter("OrderNo", OrderNo));
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.TableMappings.Add("Table", "OrderDetailss");
                da.Fill(objdt);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred GetUserManagementReport while retrieving the order details" + ex.Message.ToString());
            }
            finally
            {
                CloseConnection(conn);
            }

            return objdt;
        }

        /// <summary>
        /// Reads the MisReportMailToAdmin rows for one domain; this method only returns the rows.
        /// </summary>
        public DataTable MisReportMailToAdmin(string DomainName)
        {
            SqlConnection conn = OpenConnection();
            DataTable objdt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[MisReportMailToAdmin]";
                cmd.Parameters.Add(new SqlParameter("DomainName", DomainName));
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.TableMappings.Add("Table", "OrderDetailss");
                da.Fill(objdt);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred GetUserManagementReport while retrieving the order details" + ex.Message.ToString());
            }
            finally
            {
                CloseConnection(conn);
            }

            return objdt;
        }

        /// <summary>
        /// Reads GetDetailsMisReport with no parameters, so the result depends only on the
        /// procedure and the data.
        /// </summary>
        public DataTable GetDetailsMisReport()
        {
            SqlConnection conn = OpenConnection();
            DataTable objdt = new DataTable();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetDetailsMisReport]";
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.TableMappings.Add("Table", "OrderDetailss");
                // The table comes back with the procedure's columns even when no rows match, which
                // lets callers test Rows.Count instead of checking for null.
                da.Fill(objdt);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred GetUserManagementReport while retrieving the order details" + ex.Message.ToString());
            }
            finally
            {
                CloseConnection(conn);
            }

            return objdt;
        }
    }
}
