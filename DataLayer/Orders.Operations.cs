/*
 * Runs order-related stored procedures on SQL Server through ADO.NET and maps their results back
 * to model objects. Each public method follows the same sequence: it gets a connection from
 * OpenConnection, builds a stored-procedure SqlCommand, binds parameters, executes it, and
 * releases the connection through CloseConnection in a finally block. Results come back in one of
 * several forms: a RETURN code (mostly reduced to "equals 1"), an output parameter, a scalar, a
 * filled DataTable or DataSet, or a data reader. ID lists and shipment records are sent as
 * table-valued parameters built from in-memory DataTables. The two Process…DataSet helpers find
 * their rows through the "Notifications" table mapping that the matching fetch methods set up.
 */
using Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace DataLayer
{
    public partial class Orders : BaseClass
    {
        /// <summary>
        /// Update order item transportation cost after order placed
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="suborderID"></param>
        /// <param name="amount"></param>
        public bool UpdateTransportationCostByAmount(int? orderID, int? suborderID,decimal amount)
        {
            // Holds the procedure's RETURN code; the method reports success only when that code is
            // exactly 1, so a return of 0 or 2 both give false.
            int rows = 0;
            // The connection is opened before the try block, so if OpenConnection throws, the
            // finally block never runs and there is nothing to close.
            SqlConnection conn = OpenConnection();

            try
            {
                // 1. create a command object identifying
                //    the stored procedure
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[UpdateTransportationCostByAmount]";

                // 2. add the parameters to the command 
                //    object
                if (orderID != null)
                    cmd.Parameters.Add(new SqlParameter("OrderID", orderID));

                // Each nullable ID is bound only when it has a value. When one is left out, SQL
                // Server uses the procedure's declared default for that parameter, or raises an
                // error if the procedure declares none.
                if (suborderID != null)
                    cmd.Parameters.Add(new SqlParameter("SuborderID", suborderID));

                // The amount is always sent, and its decimal type determines the inferred SQL type
                // of the parameter.
                cmd.Parameters.Add(new SqlParameter("Amount", amount));

                // A ReturnValue-direction parameter receives the integer from the procedure's
                // RETURN statement, whatever name it is given here.
                SqlParameter retval = cmd.Parameters.Add(
                        "@ReturnVal", SqlDbType.Int);
                retval.Direction = ParameterDirection.ReturnValue;

                // 3. execute the command
                cmd.ExecuteNonQuery();
                // The value is read only after ExecuteNonQuery has completed; a procedure that
                // ends without an explicit RETURN yields 0.
                rows = (int)retval.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on both success and failure, so the connection is released even when the
                // execution or the cast above throws.
                CloseConnection(conn);
            }

            // For example, a RETURN 1 from the procedure gives true, and any other code gives
            // false.
            return (rows == 1);
        }

        /// <summary>
        /// Returns the first column of the first row of the procedure's result as text. If there
        /// are no rows, ExecuteScalar gives null and the method returns an empty string; a NULL
        /// value also becomes an empty string through DBNull's ToString. internalNote must be
        /// non-null, because its properties are read unconditionally.
        /// </summary>
        public string updateOrderInternalNote(int orderID,OrderInternalNote internalNote)
        {
            string result = string.Empty;
            
            SqlConnection conn = OpenConnection();

            try
            {
                // 1. create a command object identifying
                //    the stored procedure
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[UpdateOrderInternalNote]";

                // 2. add the parameters to the command 
                //    object
                cmd.Parameters.Add(new SqlParameter("OrderID", orderID));

                SqlParameter internalNoteParam = cmd.Parameters.Add(
                       new SqlParameter("InternalNote", SqlDbType.NVarChar));
                // The note passes through Utils.EmptyString2DBNull before binding. The NVarChar
                // type is set explicitly, so the SQL type does not depend on what that call
                // returns.
                internalNoteParam.Value = Utils.EmptyString2DBNull(internalNote.InternalNote);

                // Typed as Money so the capturable amount reaches the procedure with a fixed SQL
                // type instead of one inferred from the .NET value.
                SqlParameter remainingCapturableAmountParam = cmd.Parameters.Add(
                       new SqlParameter("RemainingCapturableAmount", SqlDbType.Money));
                remainingCapturableAmountParam.Value = internalNote.RemainingCapturableAmount;

                object scalarResult = cmd.ExecuteScalar();
                // Only a non-null scalar is converted; otherwise result keeps its initial empty
                // string.
                if (scalarResult != null)
                    result = scalarResult.ToString();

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
        /// Records a payment-authorisation failure on an order together with its ePay transaction
        /// details, and can ask the procedure to restore shopping cart items. Success means the
        /// procedure returned exactly 1.
        /// </summary>
        public bool updateOrderAuthorisationErrorMessage(int orderID, OrderAuthorisationErrorMessage authorisationErrorMessage)
        {
            int rows = 0;

            SqlConnection conn = OpenConnection();

            try
            {
                // 1. create a command object identifying
                //    the stored procedure
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[UpdateOrderAuthorisationErrorMessage]";

                // 2. add the parameters to the command 
                //    object
                cmd.Parameters.Add(new SqlParameter("OrderID", orderID));

                // The message parameter is bound only when the message is not null, so a null
                // message leaves that parameter to the procedure's default. An empty string is
                // still bound, after passing through Utils.EmptyString2DBNull.
                if (authorisationErrorMessage.AuthorisationErrorMessage != null)
                    cmd.Parameters.Add(new SqlParameter("AuthorisationErrorMessage", Utils.EmptyString2DBNull(authorisationErrorMessage.AuthorisationErrorMessage)));

                // The three ePay values are always bound, whatever their content.
                cmd.Parameters.Add(new SqlParameter("ePayTxnId", authorisationErrorMessage.ePayTxnID));
                cmd.Parameters.Add(new SqlParameter("ePayAmount", authorisationErrorMessage.ePayAmmount));
                cmd.Parameters.Add(new SqlParameter("ePayCurrency", authorisationErrorMessage.ePayCurrency));

                // The nullable flag is sent as 1 or 0 only when it has a value; for example, true
                // becomes 1. When it is null, the parameter is left out entirely.
                if (authorisationErrorMessage.restoreShoppingCartItems != null)
                    cmd.Parameters.Add(new SqlParameter("RestoreShoppingCartItems", (authorisationErrorMessage.restoreShoppingCartItems == true) ? 1 : 0));

                SqlParameter retval = cmd.Parameters.Add(
                        "@ReturnVal", SqlDbType.Int);
                retval.Direction = ParameterDirection.ReturnValue;


                cmd.ExecuteNonQuery();
                // The RETURN code is cast and compared with 1 below.
                rows = (int)retval.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return (rows == 1);
        }

        /// <summary>
        /// Item-level counterpart of the order note update. It reuses OrderInternalNote but sends
        /// only the note text, never RemainingCapturableAmount. It returns true only for a RETURN
        /// code of 1.
        /// </summary>
        public bool updateOrderItemInternalNote(int orderItemID, OrderInternalNote internalNote)
        {
            int rows = 0;

            SqlConnection conn = OpenConnection();

            try
            {
                // 1. create a command object identifying
                //    the stored procedure
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[UpdateOrderItemInternalNote]";

                // 2. add the parameters to the command 
                //    object
                cmd.Parameters.Add(new SqlParameter("OrderItemID", orderItemID));

                // A null note is not bound at all, so the procedure's default applies. A non-null
                // note is bound after passing through Utils.EmptyString2DBNull.
                if (internalNote.InternalNote != null)
                    cmd.Parameters.Add(new SqlParameter("InternalNote", Utils.EmptyString2DBNull(internalNote.InternalNote)));
                


                SqlParameter retval = cmd.Parameters.Add(
                        "@ReturnVal", SqlDbType.Int);
                retval.Direction = ParameterDirection.ReturnValue;


                cmd.ExecuteNonQuery();
                rows = (int)retval.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return (rows == 1);
        }

        /// <summary>
        /// Sets a delivery date for a set of order items and returns the procedure's first result
        /// set as a DataTable. Two table-valued parameters are sent: the item IDs, and a fixed list
        /// of customer IDs read from configuration. Any configuration or conversion error happens
        /// before execution and propagates to the caller.
        /// </summary>
        public DataTable updateOrderItemsDeliveryDate( List<int> orderItemIds,DateTime deliveryDate)
        {
            DataTable resultSet = new DataTable();
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[UpdateOrderItemsDeliveryDate]";

               
                // Columns.Add with only a name creates a string column, so each int ID is stored
                // as text and converted back on the server through the table type's column.
                DataTable dtableIds = new DataTable("OrderItemIDs");
                dtableIds.Columns.Add("ID");

                // An empty list still sends an empty table parameter; a null list throws here,
                // before the command runs.
                foreach (var i in orderItemIds)
                {
                    dtableIds.Rows.Add(i);
                }
                // A DataTable value makes SqlParameter infer SqlDbType.Structured, so no explicit
                // type is set, unlike the shipment methods below.
                cmd.Parameters.Add(new SqlParameter("OrderItemIDs", dtableIds));


                DataTable dtableChangeArrivalIds = new DataTable("ChangeArrivalDateForCustomerIDs");
                dtableChangeArrivalIds.Columns.Add("ID");
                // Each of the three appSettings keys must exist and hold an integer. A missing key
                // throws when ToString is called on null, and a non-numeric value makes
                // Convert.ToInt32 throw a FormatException.
                dtableChangeArrivalIds.Rows.Add(Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["UPSCustomerID"].ToString()));
                dtableChangeArrivalIds.Rows.Add(Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["GNCustomerID"].ToString()));
                dtableChangeArrivalIds.Rows.Add(Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["BOCustomerID"].ToString()));

                cmd.Parameters.Add(new SqlParameter("ChangeArrivalDateForCustomerIDs", dtableChangeArrivalIds));


                // The DateTime is bound as is; any time-of-day part is passed through unchanged.
                cmd.Parameters.Add(new SqlParameter("DeliveryDate", deliveryDate));

          

                    // The adapter runs the command through Fill on the already open connection and
                    // loads the first result set into resultSet.
                    SqlDataAdapter da = new SqlDataAdapter();
                    da.SelectCommand = cmd;
                    //// Add Table Mappings
                    da.TableMappings.Add("Table", "Productionlines");
                    // fill the DataSet
                    da.Fill(resultSet);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return resultSet;
        }

        /// <summary>
        /// Returns the procedure's RETURN code unchanged instead of reducing it to a bool, so the
        /// caller must interpret each code. The initial -1 is overwritten on every path that does
        /// not throw.
        /// </summary>
        public int updateOrderItemUserResponse(int orderItemID,bool userResponse)
        {
            int status = -1;

            SqlConnection conn = OpenConnection();

            try
            {
                // 1. create a command object identifying
                //    the stored procedure
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[UpdateOrderItemUserResponse]";

                // 2. add the parameters to the command 
                //    object
                cmd.Parameters.Add(new SqlParameter("OrderItemID", orderItemID));

                // A bool value makes the parameter's type inferred as Bit.
                cmd.Parameters.Add(new SqlParameter("UserResponse", userResponse));

                SqlParameter retval = cmd.Parameters.Add(
                         "@ReturnVal", SqlDbType.Int);
                retval.Direction = ParameterDirection.ReturnValue;



                cmd.ExecuteNonQuery();
                status = (int)retval.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return status;
        }

        /// <summary>
        /// Deletes an order through the procedure and reports success only when it returns exactly
        /// 1. The nullable ID is bound directly, without the null check used in
        /// UpdateTransportationCostByAmount.
        /// </summary>
        public bool deleteOrder(int? orderID)
        {
            int rows = 0;

            SqlConnection conn = OpenConnection();

            try
            {
                // 1. create a command object identifying
                //    the stored procedure
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[DeleteOrder]";

                // 2. add the parameters to the command 
                //    object
                cmd.Parameters.Add(new SqlParameter("OrderID", orderID));

                SqlParameter retval = cmd.Parameters.Add(
                        "@ReturnVal", SqlDbType.Int);
                retval.Direction = ParameterDirection.ReturnValue;

                cmd.ExecuteNonQuery();
                rows = (int)retval.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return (rows == 1);
        }

        /// <summary>
        /// Asks the procedure to put an order's stock quantities back and returns true only for a
        /// RETURN code of 1.
        /// </summary>
        public bool restoreOrderStockBalance(int orderID)
        {
            int rows = 0;

            SqlConnection conn = OpenConnection();

            try
            {
                // 1. create a command object identifying
                //    the stored procedure
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[RestoreOrderStockBalance]";

                // 2. add the parameters to the command 
                //    object
                cmd.Parameters.Add(new SqlParameter("OrderID", orderID));

                SqlParameter retval = cmd.Parameters.Add(
                        "@ReturnVal", SqlDbType.Int);
                retval.Direction = ParameterDirection.ReturnValue;


                cmd.ExecuteNonQuery();
                rows = (int)retval.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return (rows == 1);
        }

        /// <summary>
        /// Reads an order's manual ID through an output parameter instead of a result set.
        /// </summary>
        public string getOrderIdManualByOrderID(int OrderID)
        {
            string orderIdManual = string.Empty;
            SqlConnection conn = OpenConnection();

            try
            {
                // 1. create a command object identifying
                //    the stored procedure
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetOrderIdManualByOrderID]";

                // 2. add the parameters to the command 
                //    object
                cmd.Parameters.Add(new SqlParameter("OrderID", OrderID));

                // A variable-length output parameter needs an explicit size; at 100 characters,
                // any longer value written by the procedure comes back cut to 100 characters.
                SqlParameter param = cmd.Parameters.Add(
                        new SqlParameter("OrderIdManual", SqlDbType.NVarChar, 100));
                param.Direction = ParameterDirection.Output;

                // 3. execute the command
                cmd.ExecuteNonQuery();
                // A NULL output value becomes an empty string through DBNull's ToString, so an
                // order without a manual ID gives "".
                orderIdManual = param.Value.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return orderIdManual;
        }

        /// <summary>
        /// Sets or clears the payment-received flag on an order and returns true only when the
        /// procedure's RETURN code is 1.
        /// </summary>
        public bool updateOrderIsIsPaymentReceived(int orderID, bool isPaymentReceived)
        {
            // Default return false;
            int rows = 0;

            // Open Connection
            SqlConnection conn = OpenConnection();

            try
            {
                // Create a command object identifying the stored procedure
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[UpdateOrderSetIsPaymentReceived]";

                // Add the parameters to the command object
                cmd.Parameters.Add(new SqlParameter("OrderID", orderID));
                // The flag is converted to an int 1 or 0, for example false becomes 0, so the
                // parameter is inferred as Int rather than Bit.
                cmd.Parameters.Add(new SqlParameter("IsPaymentReceived", (isPaymentReceived) ? 1 : 0));

                SqlParameter retval = cmd.Parameters.Add(
                        "@ReturnVal", SqlDbType.Int);
                retval.Direction = ParameterDirection.ReturnValue;

                // Execute the command
                cmd.ExecuteNonQuery();
                rows = (int)retval.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return (rows == 1);
        }

        /// <summary>
        /// Create UPS shipment tracking
        /// </summary>
        /// <param name="objUPSShipmentResponse"></param>
        public bool USPUPSshipmentTracking(UPSShipmentResponse objUPSShipmentResponse, int? OrderId, string OrderNumber, int? UserCurrencyId,string JsonResp,string Imagepath, string TransactionIdentifier, string SuborderNumber)
        {
            // A null response returns false before any connection is opened. Once the command has
            // run, the method returns true, and every database error propagates as an exception
            // instead of a false result.
            Boolean isResult = false;
            if (objUPSShipmentResponse == null)
                return false;

            var Transportationcharges = string.Empty;
            // ShipmentResponse and ShipmentResults must be non-null at this point. A missing
            // ShipmentCharges leaves the charge as an empty string, while a present one must also
            // carry TransportationCharges.
            if (objUPSShipmentResponse.ShipmentResponse.ShipmentResults.ShipmentCharges != null)
            {
                Transportationcharges = objUPSShipmentResponse.ShipmentResponse.ShipmentResults.ShipmentCharges.TransportationCharges.MonetaryValue;
            }


            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[USPUPSshipmentTracking]";

                // add udt table //
                DataTable dtableUPSshipmentTracking = new DataTable("UPSshipmentTrackingTableType");
                dtableUPSshipmentTracking.Columns.Add("TransactionIdentifier");
                dtableUPSshipmentTracking.Columns.Add("OrderID");
                dtableUPSshipmentTracking.Columns.Add("TransStatus");
                dtableUPSshipmentTracking.Columns.Add("TransportationCharge");
                dtableUPSshipmentTracking.Columns.Add("CurrencyIdFromUPS");
                dtableUPSshipmentTracking.Columns.Add("UserCurrencyId");
                dtableUPSshipmentTracking.Columns.Add("RatedPackageWeight");
                dtableUPSshipmentTracking.Columns.Add("JsonShipmentsResponse");
                dtableUPSshipmentTracking.Columns.Add("LabelImageFormat");
                dtableUPSshipmentTracking.Columns.Add("GraphicImage");
                dtableUPSshipmentTracking.Columns.Add("OrderNumber");
                dtableUPSshipmentTracking.Columns.Add("SuborderNumber");


                // Exactly one row is added per call, and it is built from the response's status
                // description, billing weight and label image format code together with the
                // caller's arguments.
                if (objUPSShipmentResponse != null)
                {
                    dtableUPSshipmentTracking.Rows.Add(
                        TransactionIdentifier,
                        OrderId,
                        objUPSShipmentResponse.ShipmentResponse.Response.ResponseStatus.Description,
                        Transportationcharges,
                        15,
                        UserCurrencyId,
                        objUPSShipmentResponse.ShipmentResponse.ShipmentResults.BillingWeight.Weight,
                        JsonResp,
                        objUPSShipmentResponse.ShipmentResponse.ShipmentResults.PackageResults.ShippingLabel.ImageFormat.Code,
                        Imagepath,
                        OrderNumber,
                        SuborderNumber);
                }
                // AddWithValue infers a type from the DataTable, and SqlDbType is then set to
                // Structured explicitly so the table is sent as a table-valued parameter.
                SqlParameter paramUPSshipmentTracking = cmd.Parameters.AddWithValue("UPSshipmentTrackingTableType", dtableUPSshipmentTracking);
                paramUPSshipmentTracking.SqlDbType = SqlDbType.Structured;
                cmd.ExecuteNonQuery();
                // Set only after ExecuteNonQuery returns without throwing.
                isResult = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

                CloseConnection(conn);
            }
            return isResult;
        }



        /// <summary>
        /// Create DHL shipment tracking
        /// </summary>
        /// <param name="objDDHLShipmentResponse"></param>
        public bool DHLshipmentTracking(DHLShipmentResponse objDDHLShipmentResponse, int? OrderId, string OrderNumber, int? UserCurrencyId,string JsonResp,string Imagepath, string TransactionIdentifier, string SuborderNumber)
        {
            // Same flow as the other shipment tracking method, but most row values are fixed
            // instead of read from the response: the status is "Success", the charge "0" and the
            // weight "0". A null response returns false without touching the database.
            Boolean isResult = false;
            if (objDDHLShipmentResponse == null)
                return false;

            var Transportationcharges = "0";
            var Imageformat = string.Empty;
            // Each label overwrites Imageformat, so the format of the last label is used. For
            // example, labels with formats "pdf" then "png" give "png", and an empty label list
            // leaves an empty string. LabelImage itself must be non-null.
            foreach (var item in objDDHLShipmentResponse.ShipmentResponse.LabelImage)
            {
                Imageformat = item.LabelImageFormat;
            }

            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[DHLshipmentTrackings]";

                // add udt table //
                DataTable dtableDHLshipmentTracking = new DataTable("DHLshipmentTrackingTableType");
                dtableDHLshipmentTracking.Columns.Add("TransactionIdentifier");
                dtableDHLshipmentTracking.Columns.Add("OrderID");
                dtableDHLshipmentTracking.Columns.Add("TransStatus");
                dtableDHLshipmentTracking.Columns.Add("TransportationCharge");
                dtableDHLshipmentTracking.Columns.Add("CurrencyIdFromUPS");
                dtableDHLshipmentTracking.Columns.Add("UserCurrencyId");
                dtableDHLshipmentTracking.Columns.Add("RatedPackageWeight");
                dtableDHLshipmentTracking.Columns.Add("JsonShipmentsResponse");
                dtableDHLshipmentTracking.Columns.Add("LabelImageFormat");
                dtableDHLshipmentTracking.Columns.Add("GraphicImage");
                dtableDHLshipmentTracking.Columns.Add("OrderNumber");
                dtableDHLshipmentTracking.Columns.Add("SuborderNumber");

                if (objDDHLShipmentResponse != null)
                {
                    // The fixed 15 goes into the currency column here too, and the status, charge
                    // and weight are constants.
                    dtableDHLshipmentTracking.Rows.Add(
                        TransactionIdentifier,
                        OrderId,
                        "Success",
                        Transportationcharges,
                        15,
                        UserCurrencyId,
                        "0",
                        JsonResp,
                        Imageformat,
                        Imagepath,
                        OrderNumber,
                        SuborderNumber);
                }
                // SqlDbType is set to Structured explicitly after AddWithValue, as in the other
                // shipment method.
                SqlParameter paramDHLshipmentTracking = cmd.Parameters.AddWithValue("DHLshipmentTrackingTableType", dtableDHLshipmentTracking);
                paramDHLshipmentTracking.SqlDbType = SqlDbType.Structured;
                cmd.ExecuteNonQuery();
                isResult = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

                CloseConnection(conn);
            }
            return isResult;
        }

        /// <summary>
        /// Sums suborder fees on the server and copies the first row into an OrderItemTotalFee.
        /// With no rows, the returned object keeps its default property values.
        /// </summary>
        public OrderItemTotalFee GetOrderItemTotalFee(int? suborderID)
        {
            OrderItemTotalFee OrderItemTotalPrices = new OrderItemTotalFee();

            DataTable dt = new DataTable();

            SqlConnection conn = OpenConnection();

            try
            {
                //get suborder item fees
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetSuborderitemsfees]";

                // A null suborder ID is bound as is; the procedure decides what that selects.
                cmd.Parameters.Add(new SqlParameter("SuborderID", suborderID));

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                // Add Table Mappings
                da.TableMappings.Add("Table", "Orders");
                // fill the DataSet
                da.Fill(dt);

                // Only row 0 is read; any further rows are ignored.
                if (dt.Rows.Count > 0)
                {
                    // Each value goes through ToString and Convert.ToDecimal in the current
                    // culture, so a value such as 12.50 round-trips to 12.50m. A NULL column
                    // becomes "" and throws a FormatException.
                    OrderItemTotalPrices.TotalCustomFee = Convert.ToDecimal(dt.Rows[0]["TotalCustomFee"].ToString());
                    OrderItemTotalPrices.TotalShippingFee = Convert.ToDecimal(dt.Rows[0]["TotalShippingFee"].ToString());
                    OrderItemTotalPrices.TotalTransporationcost = Convert.ToDecimal(dt.Rows[0]["TotalTransporationcost"].ToString());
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

            return OrderItemTotalPrices;
        }
        /// <summary>
        /// Get the total fees and transportation cost of an order
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public OrderItemTotalFee GetWSATotalTransporatationcost(int? orderID)
        {
            // Same shape as GetOrderItemTotalFee but keyed by order ID through a different
            // procedure. The same three columns are read from the first row.
            OrderItemTotalFee OrderItemTotalPrices = new OrderItemTotalFee();

            DataTable dt = new DataTable();

            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetWSATotalTransporatationcost]";

                cmd.Parameters.Add(new SqlParameter("OrderID", orderID));

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                // Add Table Mappings
                da.TableMappings.Add("Table", "Orders");
                // fill the DataSet
                da.Fill(dt);

                // With no rows, the default-constructed object is returned unchanged; otherwise a
                // NULL in any of the three columns throws during conversion.
                if (dt.Rows.Count > 0)
                {
                    OrderItemTotalPrices.TotalCustomFee = Convert.ToDecimal(dt.Rows[0]["TotalCustomFee"].ToString());
                    OrderItemTotalPrices.TotalShippingFee = Convert.ToDecimal(dt.Rows[0]["TotalShippingFee"].ToString());
                    OrderItemTotalPrices.TotalTransporationcost = Convert.ToDecimal(dt.Rows[0]["TotalTransporationcost"].ToString());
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

            return OrderItemTotalPrices;
        }

        /// <summary>
        /// Fetches the notifications for one suborder into a DataSet and hands it to
        /// ProcessSuborderNotificationsDataSet for mapping.
        /// </summary>
        public List<OrderNotification> GetOrderNotificationsBySuborderID(int SuborderID)
        {
            List<OrderNotification> notifications = new List<OrderNotification>();

            DataSet ds = new DataSet();

            SqlConnection conn = OpenConnection();

            try
            {
                //get order notifications
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetOrderNotificationsBySuborderID]";

                cmd.Parameters.Add(new SqlParameter("SuborderID", SuborderID));


                // Fill into a DataSet names the first result table "Table", and the mapping below
                // renames it "Notifications". Without that mapping, the lookup in
                // ProcessSuborderNotificationsDataSet would find no table.
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                // Add Table Mappings
                da.TableMappings.Add("Table", "Notifications");
                // fill the DataSet
                da.Fill(ds);

                notifications = ProcessSuborderNotificationsDataSet(ds);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return notifications;
        }

        /// <summary>
        /// Inserts a notification and returns the new ID taken from the procedure's RETURN value. A
        /// RETURN of 0 or less is turned into null, so 42 gives 42 and 0 gives null.
        /// </summary>
        public int? CreateOrderNotification(OrderNotification orderNotification)
        {
            int notificationID = 0;

            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[CreateOrderNotification]";

                // AddWithValue infers both parameter types from the model's property values.
                cmd.Parameters.AddWithValue("SuborderID", orderNotification.SuborderID);
                cmd.Parameters.AddWithValue("NotificationMessage", orderNotification.NotificationMessage);


                SqlParameter retval = cmd.Parameters.Add(
                "@ReturnVal", SqlDbType.Int);
                retval.Direction = ParameterDirection.ReturnValue;


                cmd.ExecuteNonQuery();
                notificationID = (int)retval.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            // Callers can test for null instead of checking for a non-positive ID.
            if (notificationID <= 0)
                return null;
            else
                return notificationID;
        }

        /// <summary>
        /// Maps each row of the "Notifications" table into an OrderNotification. The DataSet must
        /// contain a table by that name, as set up by GetOrderNotificationsBySuborderID's table
        /// mapping.
        /// </summary>
        public List<OrderNotification> ProcessSuborderNotificationsDataSet(DataSet ds)
        {
            List<OrderNotification> notifications = new List<OrderNotification>();
            OrderNotification notification;

            foreach (DataRow row in ds.Tables["Notifications"].Rows)
            {
                // The ID and timestamp use direct casts, so a NULL or a different numeric or date
                // type in those columns throws an InvalidCastException. A NULL message becomes an
                // empty string.
                notification = new OrderNotification()
                {
                    OrderNotificationID = (int)row["OrderNotificationID"],
                    NotificationMessage = row["NotificationMessage"].ToString(),
                    NotificationSentUTC = (DateTime)row["NotificationSentUTC"],
                };
                notifications.Add(notification);
            }
            return notifications;
        }

        /// <summary>
        /// Returns one page of notification alarms for the logged-in customer, optionally narrowed
        /// to a single customer. The procedure does the paging with the given size and index.
        /// </summary>
        public List<OrderNotificationAlarm> GetOrderNotificationsAlarmWidget(int pageSize, int pageIndex, int LoggedInCustomerID,int? customerID)
        {
            List<OrderNotificationAlarm> Notifications = new List<OrderNotificationAlarm>();

            DataSet ds = new DataSet();

            SqlConnection conn = OpenConnection();

            try
            {
                //get order notification alarms
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetOrderNotificationsAlarms]";

                //add parameters to get paged list
                cmd.Parameters.Add(new SqlParameter("PageSize", pageSize));
                cmd.Parameters.Add(new SqlParameter("PageIndex", pageIndex));
                cmd.Parameters.Add(new SqlParameter("LoggedInCustomerID", LoggedInCustomerID));
                // CustomerID is sent only when supplied; otherwise the procedure's default for
                // that parameter applies.
                if (customerID!=null)
                cmd.Parameters.Add(new SqlParameter("CustomerID", customerID));

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                // Add Table Mappings
                da.TableMappings.Add("Table", "Notifications");
                // fill the DataSet
                da.Fill(ds);

                Notifications = ProcessOrderNotificationAlarmsDataSet(ds);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseConnection(conn);
            }

            return Notifications;
        }

        /// <summary>
        /// Builds one alarm per row of the "Notifications" table. Integer columns are unboxed
        /// directly, so each must come back as SQL int exactly; a bigint or a NULL throws an
        /// InvalidCastException.
        /// </summary>
        public List<OrderNotificationAlarm> ProcessOrderNotificationAlarmsDataSet(DataSet ds)
        {
            List<OrderNotificationAlarm> notifications = new List<OrderNotificationAlarm>();
            OrderNotificationAlarm notification;

            foreach (DataRow row in ds.Tables["Notifications"].Rows)
            {
                notification = new OrderNotificationAlarm()
                {
                    SuborderID = (int)row["SuborderID"],
                    OrderID = (int)row["OrderID"],
                    SuborderNumber = row["SuborderNumber"].ToString(),
                    DeliveryDate = (DateTime)row["DeliveryDate"],
                    UserName = row["UserName"].ToString(),
                    CompanyName = row["CompanyName"].ToString(),
                    InvoiceCountryName = row["InvoiceCountryName"].ToString(),
                    DeliveryCountryName = row["DeliveryCountryName"].ToString(),
                    CustomerID = (int)row["CustomerID"],
                    CustomerName=row["CustomerName"].ToString(),
                    DaysToNotificationAlarm = (int)row["DaysToNotificationAlarm"],
                    IsNotificationSent = (row["OrderNotificationID"]==DBNull.Value)?false:true,
                    TotalItemsCount= (int)row["TotalItemsCount"]

                };
                notifications.Add(notification);
            }

            return notifications;
        }

        /// <summary>
        /// Counts how many of an order's items are set for pickup at the warehouse. The count can
        /// be limited to the item IDs given in a comma-separated string, for example "12,15", which
        /// becomes two table rows.
        /// </summary>
        public PickupatWarehouseItems CheckPickupatWarehouseItems(int orderID, string orderItems)
        {
            PickupatWarehouseItems pickupatWarehouseItems = new PickupatWarehouseItems();

            DataTable dt = new DataTable();

            DataTable dtableIds = new DataTable("ItemIDs");
            // The ID table is built before the connection is opened, so a malformed list fails
            // without touching the database. "12,,15" or "a" throws a FormatException, while
            // surrounding spaces such as " 15" parse.
            if (!string.IsNullOrEmpty(orderItems))
            {

                dtableIds.Columns.Add("ID");
                List<string> itemIds = orderItems.Split(',').ToList();
                foreach (var item in itemIds)
                {
                    dtableIds.Rows.Add(Convert.ToInt32(item));
                }

            }

            SqlConnection conn = OpenConnection();

            try
            {
                //check pickup at warehouse items
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[CheckPickupatWarehouseItems]";

                cmd.Parameters.Add(new SqlParameter("OrderID", orderID));

                // An empty or missing item list sends no table parameter at all, so the
                // procedure's default for IDsTableParameter applies.
                if (dtableIds != null && dtableIds.Rows.Count > 0)
                {
                    SqlParameter paramId = cmd.Parameters.AddWithValue("IDsTableParameter", dtableIds);
                    paramId.SqlDbType = SqlDbType.Structured;
                }

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                // fill the DataTable
                da.Fill(dt);
                // Only the first row is read; with no rows, both counts keep their default values.
                if (dt.Rows.Count > 0)
                {   
                    pickupatWarehouseItems.ItemCount = Convert.ToInt32(dt.Rows[0]["ItemCount"].ToString());
                    pickupatWarehouseItems.PickupatWarehouseCount = Convert.ToInt32(dt.Rows[0]["PickupatWarehouseCount"].ToString());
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
            return pickupatWarehouseItems;
        }


        /// <summary>
        /// Reads order summary rows by column position, so the procedure's result columns must stay
        /// in the order 0 to 22 that the assignments below expect.
        /// </summary>
        public List<Order> GetOrderSummary(string languageCode, int? customerId,bool includeChildShopOrders,DateTime? orderPlacedFromDate, DateTime? orderPlacedToDate, int? orderID)
        {

            List<Order> orders= new List<Order>();
            SqlConnection conn = OpenConnection();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[GetOrderSummary]";

                cmd.Parameters.Add(new SqlParameter("LanguageCode", languageCode));
                // The nullable filters are bound as is, whether or not they have a value.
                cmd.Parameters.Add(new SqlParameter("CustomerID", customerId));
                // The bool is sent as an int 1 or 0, for example true becomes 1.
                cmd.Parameters.Add(new SqlParameter("IncludeChildShopOrders", includeChildShopOrders == true ? 1 : 0));
                cmd.Parameters.Add(new SqlParameter("OrderPlacedFromDate", orderPlacedFromDate));
                cmd.Parameters.Add(new SqlParameter("OrderPlacedToDate", orderPlacedToDate));
                cmd.Parameters.Add(new SqlParameter("OrderID", orderID));



                // The reader is disposed by the using block before the finally block closes the
                // connection.
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // GetString and GetInt32 throw on a NULL column, so every text column here
                        // must be non-NULL in the result.
                        Order order = new Order()
                        {
                            OrderID = reader.GetInt32(0),
                            OrderCreationDate = reader.GetDateTime(1),
                            OrderIdManual = reader.GetString(2),
                            OrderStatusID = reader.GetInt32(3),
                            OrderStatusDate = reader.GetDateTime(4),
                            CustomerID = reader.GetInt32(5),
                            UserID = reader.GetInt32(6),
                            UserCompanyName = reader.GetString(7),
                            OrderStatusCode = reader.GetString(8),
                            UserName = reader.GetString(9),
                            UserDepartment = reader.GetString(10),
                            CompanyName=reader.GetString(11),
                            ShopDetailsName = reader.GetString(12),
                            CustomerName = reader.GetString(13),
                            CustomerCompanyName = reader.GetString(14),
                            CustomerContactNumber = reader.GetString(15),
                            CustomerContactEmail = reader.GetString(16),
                            domainName = reader.GetString(17),
                            CustomerContactPerson = reader.GetString(18),
                            UserEmail = reader.GetString(19),
                            UserPhoneNumber = reader.GetString(20),
                            TotalItemsCount=reader.GetInt32(21),
                            OrderStatus = reader.GetString(22)
                        };

                        orders.Add(order);

                    }
                }

            }
            catch (SqlException)
            {
                // Only a SqlException is replaced, and the new exception carries just this fixed
                // message. Other failures, such as a NULL read or a type mismatch in the mapping
                // above, propagate unchanged.
                throw new Exception("An error occurred while retrieving the order summary");
            }
            finally
            {
                // close the db connection
                CloseConnection(conn);
            }
            return orders;
        }
    }
}
