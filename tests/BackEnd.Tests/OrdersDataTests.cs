/*
 * Tests DataLayer.Orders methods directly against the BackEnd database. Each test either reads the
 * seeded order or inserts its own rows with raw SQL through Sql and Id, then calls an Orders
 * method and checks both its return value and the stored columns, which are read back as one
 * '|'-joined string per row. Unique names (Guids, random user IDs, new customers) keep rows from
 * earlier runs or other tests out of the queried results.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DataLayer;
using Models;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// DataLayer.Orders (Orders.Operations.cs, Orders.Reports.cs) against the database through the SQL Server stand-in.
    /// Read-only tests use the seed order ORD-SEED-1 (90_seed_orders.sql); the others make their own orders.
    /// </summary>
    public class OrdersDataTests
    {
        /// <summary>
        /// A single Orders instance is used by every test in this class.
        /// </summary>
        readonly Orders orders = new Orders();

        /// <summary>
        /// Opens a new connection from the "BackEnd" connection string on each call and returns the
        /// first column of the first row. For an INSERT followed by SELECT LAST_INSERT_ID(), the
        /// insert yields no rows, so the scalar is the new key.
        /// </summary>
        static object Sql(string text)
        {
            using (var c = new SqlConnection(ConfigurationManager.ConnectionStrings["BackEnd"].ConnectionString))
            {
                c.Open();
                return new SqlCommand(text, c).ExecuteScalar();
            }
        }

        /// <summary>
        /// Convert.ToInt32 turns a null scalar (no row found) into 0, and throws on DBNull.
        /// </summary>
        static int Id(string text) => Convert.ToInt32(Sql(text));

        /// <summary>
        /// Both properties query the database again on every access.
        /// </summary>
        static int SeedOrder => Id("SELECT OrderID FROM Orders WHERE OrderIdManual = 'ORD-SEED-1'");
        static int SeedShop => Id("SELECT CustomerID FROM Customers WHERE Name = 'Order Shop'");

        // A new order of the customer with one suborder (delivery 2030-01-01) holding 3 x the product: {order, suborder, item}.
        static int[] NewOrder(int customerID, int productID = 0, int userID = 0)
        {
            // The 'T-' prefix plus 32 hex digits makes OrderIdManual unique per call; NULLIF
            // stores a userID of 0 as NULL, and the values are interpolated into the SQL text.
            int o = Id($"INSERT INTO Orders (OrderIdManual, CustomerID, UserID) VALUES ('T-{Guid.NewGuid():N}', {customerID}, NULLIF({userID}, 0)); SELECT LAST_INSERT_ID()");
            int s = Id($"INSERT INTO Suborders (OrderID, SuborderNumber, DeliveryDate) VALUES ({o}, 'S-{o}', '2030-01-01'); SELECT LAST_INSERT_ID()");
            int i = Id($"INSERT INTO OrderItems (OrderID, SuborderID, ProductID, Quantity) VALUES ({o}, {s}, {productID}, 3); SELECT LAST_INSERT_ID()");
            return new[] { o, s, i };
        }

        [Fact]
        public void NotesAndFlags_AreStored()
        {
            // A random user keeps the shopping cart sum checked at the end limited to rows that
            // this test's cart restore created.
            int user = new Random().Next(100000, 1000000);
            var n = NewOrder(90001, 7, user);
            Assert.True(orders.UpdateTransportationCostByAmount(n[0], null, 12.5m));
            Assert.False(orders.UpdateTransportationCostByAmount(-1, null, 1m));
            Assert.Equal("note", orders.updateOrderInternalNote(n[0], new OrderInternalNote { InternalNote = "note", RemainingCapturableAmount = 40m }));
            // The expected string below shows '-' for the order note, so an empty note is stored
            // as NULL, while RemainingCapturableAmount, left unset here, keeps the 40.00 from the
            // previous call.
            Assert.Equal("", orders.updateOrderInternalNote(n[0], new OrderInternalNote { InternalNote = "" }));
            Assert.True(orders.updateOrderAuthorisationErrorMessage(n[0], new OrderAuthorisationErrorMessage
                { AuthorisationErrorMessage = "declined", ePayTxnID = "tx", ePayAmmount = 9m, ePayCurrency = 208, restoreShoppingCartItems = true }));
            Assert.False(orders.updateOrderAuthorisationErrorMessage(-1, new OrderAuthorisationErrorMessage()));
            Assert.True(orders.updateOrderItemInternalNote(n[2], new OrderInternalNote { InternalNote = "item" }));
            // Returns the affected row count: 1 for the real item, 0 for an unknown ID.
            Assert.Equal(1, orders.updateOrderItemUserResponse(n[2], true));
            Assert.Equal(0, orders.updateOrderItemUserResponse(-1, true));
            Assert.True(orders.updateOrderIsIsPaymentReceived(n[0], true));
            // CONCAT_WS skips NULL arguments, so COALESCE keeps the order note's position. The
            // fields in order are transport cost, order note, capturable amount, error message,
            // transaction ID, amount, currency, payment flag, item note, user response, and cart
            // quantity.
            Assert.Equal("12.50|-|40.00|declined|tx|9.00|208|1|item|1|3", Sql(
                "SELECT CONCAT_WS('|', s.SuborderTransportationCost, COALESCE(o.InternalNote, '-'), o.RemainingCapturableAmount, o.AuthorisationErrorMessage, " +
                "o.ePayTxnID, o.ePayAmmount, o.ePayCurrency, o.isPaymentReceived, oi.InternalNote, oi.UserResponse, " +
                $"(SELECT SUM(c.Quantity) FROM ShoppingCartItems c WHERE c.UserID = {user} AND c.ProductID = 7)) " +
                $"FROM Orders o JOIN Suborders s ON s.OrderID = o.OrderID JOIN OrderItems oi ON oi.OrderID = o.OrderID WHERE o.OrderID = {n[0]}"));
        }

        [Fact]
        public void DeliveryDate_MovesArrivalOnlyForTheSettingsCustomers()
        {
            int[] ups = NewOrder(2), other = NewOrder(90002);
            var date = new DateTime(2031, 3, 4);
            // One call updates items of two different customers: customer 2 and customer 90002.
            var dt = orders.updateOrderItemsDeliveryDate(new List<int> { ups[2], other[2] }, date);
            Assert.Equal(2, dt.Rows.Count);
            // DataRowCollection is non-generic, hence the Cast<DataRow>; every returned row
            // carries the new DeliveryDate.
            Assert.All(dt.Rows.Cast<DataRow>(), r => Assert.Equal(date, r["DeliveryDate"]));
            // Only customer 2's item gets ArrivalDate moved to the new date; the other customer's
            // item keeps DBNull.
            Assert.Equal(date, dt.Select("OrderItemID = " + ups[2])[0]["ArrivalDate"]);
            Assert.Equal(DBNull.Value, dt.Select("OrderItemID = " + other[2])[0]["ArrivalDate"]);
        }

        [Fact]
        public void DeleteRestoreStockAndNumber()
        {
            // A new product with stock 5 and an order of 3 units gives a known result: restoring
            // adds the 3 back, for 8.
            int p = Id("INSERT INTO Products (ProductIdManual) VALUES ('P-ORD-T'); SELECT LAST_INSERT_ID()");
            Sql($"INSERT INTO ProductStock (ProductID, StockBalance) VALUES ({p}, 5)");
            var n = NewOrder(90003, p);
            Assert.True(orders.restoreOrderStockBalance(n[0]));
            Assert.Equal(8, Id($"SELECT StockBalance FROM ProductStock WHERE ProductID = {p}"));
            Assert.StartsWith("T-", orders.getOrderIdManualByOrderID(n[0]));
            // An unknown order gives an empty string, not null.
            Assert.Equal("", orders.getOrderIdManualByOrderID(-1));
            // The last argument of GetOrderSummary limits it to one order; the order shows once
            // before deleteOrder and is gone after it.
            Assert.Single(orders.GetOrderSummary("en", null, false, null, null, n[0]));
            Assert.True(orders.deleteOrder(n[0]));
            Assert.Empty(orders.GetOrderSummary("en", null, false, null, null, n[0]));
            Assert.False(orders.deleteOrder(-1));
        }

        [Fact]
        public void ShipmentTracking_StoresUpsAndDhlBookings()
        {
            int order = NewOrder(90004)[0];
            string tx = Guid.NewGuid().ToString("N");
            var ups = new UPSShipmentResponse { ShipmentResponse = new UPSShipmentResponseBody
            {
                Response = new UPSResponse { ResponseStatus = new UPSCodeDescription { Description = "Success" } },
                ShipmentResults = new UPSShipmentResults
                {
                    ShipmentCharges = new UPSShipmentCharges { TransportationCharges = new UPSCharge { MonetaryValue = "12.34" } },
                    BillingWeight = new UPSBillingWeight { Weight = "1.5" },
                    PackageResults = new UPSPackageResults { ShippingLabel = new UPSShippingLabel { ImageFormat = new UPSCodeDescription { Code = "GIF" } } }
                }
            } };
            var dhl = new DHLShipmentResponse { ShipmentResponse = new DHLShipmentResponseBody { LabelImage = new List<DHLLabelImage> { new DHLLabelImage { LabelImageFormat = "PDF" } } } };
            // Each call returns true and adds one tracking row; the transaction IDs get U and D
            // prefixes plus a fresh Guid.
            Assert.True(orders.USPUPSshipmentTracking(ups, order, "T", 1, "{}", "u.gif", "U" + tx, "S"));
            Assert.True(orders.DHLshipmentTracking(dhl, order, "T", 1, "{}", "d.pdf", "D" + tx, "S"));
            // A null response returns false and adds no row, as the two-entry result below shows.
            Assert.False(orders.USPUPSshipmentTracking(null, order, "T", 1, "{}", "u.gif", "X" + tx, "S"));
            // Rows joined in ID order: UPS takes its charge (12.34) and weight (1.5) from the
            // response, while the DHL row, whose response holds only a label format, stores 0.00
            // and 0 for them.
            Assert.Equal("UPS|Success|12.34|15|1|1.5|GIF|u.gif,DHL|Success|0.00|15|1|0|PDF|d.pdf", Sql(
                "SELECT GROUP_CONCAT(CONCAT_WS('|', Carrier, TransStatus, TransportationCharge, CurrencyIdFromUPS, UserCurrencyId, RatedPackageWeight, " +
                $"LabelImageFormat, GraphicImage) ORDER BY ShipmentTrackingID) FROM ShipmentTrackings WHERE OrderID = {order}"));
        }

        [Fact]
        public void Fees_OfSuborderAndOrder()
        {
            // The scalar takes the first matching row, so sub is the seed order's suborder.
            int order = SeedOrder, sub = Id($"SELECT SuborderID FROM Suborders WHERE OrderID = {order}");
            var s = orders.GetOrderItemTotalFee(sub);
            Assert.Equal(new[] { 7m, 4m, 15m }, new[] { s.TotalCustomFee, s.TotalShippingFee, s.TotalTransporationcost });
            var o = orders.GetWSATotalTransporatationcost(order);
            // At order level the custom fee and transport cost match the suborder's, while the
            // shipping fee is 8 rather than 4.
            Assert.Equal(new[] { 7m, 8m, 15m }, new[] { o.TotalCustomFee, o.TotalShippingFee, o.TotalTransporationcost });
        }

        [Fact]
        public void Notifications_CreateListAndAlarms()
        {
            // A new parent shop and child shop give the widget a customer scope that holds only
            // this test's two orders.
            int shop = Id("INSERT INTO Customers (Name) VALUES ('Alarm Shop'); SELECT LAST_INSERT_ID()");
            int child = Id($"INSERT INTO Customers (Name, ParentCustomerID) VALUES ('Alarm Child', {shop}); SELECT LAST_INSERT_ID()");
            int[] a = NewOrder(shop), b = NewOrder(child);
            // Only suborder a gets a notification, which is why the widget below reports true for
            // a and false for b.
            int? id = orders.CreateOrderNotification(new OrderNotification { SuborderID = a[1], NotificationMessage = "late" });
            var sent = orders.GetOrderNotificationsBySuborderID(a[1]).Single();
            Assert.Equal(id, sent.OrderNotificationID);
            Assert.Equal("late", sent.NotificationMessage);
            // The two leading arguments act as page size and page index: (10, 1) lists both
            // suborders, a first.
            var all = orders.GetOrderNotificationsAlarmWidget(10, 1, shop, null);     // the shop and its child shop
            Assert.Equal(new[] { a[1], b[1] }, all.Select(x => x.SuborderID));
            Assert.Equal(new[] { true, false }, all.Select(x => x.IsNotificationSent));
            var page2 = orders.GetOrderNotificationsAlarmWidget(1, 2, shop, null).Single();
            Assert.Equal(b[1], page2.SuborderID);
            // With page size 1, page 2 holds only b, yet TotalItemsCount counts both.
            Assert.Equal(2, page2.TotalItemsCount);
            // With 0 as the third argument and the shop as the fourth, only the shop's own
            // suborder is returned, not the child's.
            Assert.Equal(a[1], orders.GetOrderNotificationsAlarmWidget(10, 1, 0, shop).Single().SuborderID);
        }

        [Fact]
        public void PickupAndSummary()
        {
            int order = SeedOrder, shop = SeedShop;
            // Item IDs in ascending order, as strings, for building the comma-separated list
            // below.
            var items = Sql($"SELECT GROUP_CONCAT(OrderItemID ORDER BY OrderItemID) FROM OrderItems WHERE OrderID = {order}").ToString().Split(',');
            var all = orders.CheckPickupatWarehouseItems(order, null);
            Assert.Equal(new[] { 3, 1 }, new[] { all.ItemCount, all.PickupatWarehouseCount });
            var some = orders.CheckPickupatWarehouseItems(order, items[1] + "," + items[2]);
            // Leaving out items[0] drops the pickup count to 0, so the first item is the one
            // picked up at the warehouse.
            Assert.Equal(new[] { 2, 0 }, new[] { some.ItemCount, some.PickupatWarehouseCount });

            // The "da" language gives the Danish status name "Ny" for status code NEW.
            var o = orders.GetOrderSummary("da", shop, false, new DateTime(2024, 5, 10, 20, 0, 0), new DateTime(2024, 5, 10), null).Single();
            Assert.Equal(new object[] { order, "ORD-SEED-1", "NEW", "Ny", "order.olivia", "Sales", "ordershop.test", "Otto Order", "+45 2000", 3 },
                new object[] { o.OrderID, o.OrderIdManual, o.OrderStatusCode, o.OrderStatus, o.UserName, o.UserDepartment, o.domainName, o.CustomerContactPerson, o.UserPhoneNumber, o.TotalItemsCount });
            int child = Id("SELECT CustomerID FROM Customers WHERE Name = 'Order Child Shop'");
            int childOrder = NewOrder(child)[0];
            // The third argument decides whether child shops' orders are included: a new order of
            // the child shop shows up only when it is true.
            Assert.DoesNotContain(orders.GetOrderSummary("en", shop, false, null, null, null), x => x.OrderID == childOrder);
            Assert.Contains(orders.GetOrderSummary("en", shop, true, null, null, null), x => x.OrderID == childOrder);
        }

        [Fact]
        public void DetailsAndUploads()
        {
            int order = SeedOrder;
            var d = orders.GetOrderDetails("da", SeedShop, order, null, null);
            // Three detail rows in item order, with names in the "da" language where the rows
            // return one.
            Assert.Equal(new[] { "Ordrekrus", "Order Gift Card", "Ordrekrus" }, d.Rows.Cast<DataRow>().Select(r => (string)r["ProductName"]));
            var f = orders.GetOrderDetailsFulFillment(order);
            Assert.Equal(new object[] { "Order Street 1", "ORD-SEED-1-1", "P-ORD-1", "SEED-TRK-1" },
                new[] { f.Rows[0]["DeliveryAddress"], f.Rows[0]["SuborderNumber"], f.Rows[0]["ItemCode"], f.Rows[0]["TransactionIdentifier"] });
            Assert.Equal("GIFT-0001", orders.GetOrderDetailsDigitalProduct(order).Rows.Cast<DataRow>().Single()["DigitalCode"]);

            // The random file name is the key for finding the upload row again.
            string file = Guid.NewGuid().ToString("N") + ".xlsx";
            orders.GetUploadFiledetails(new TrackUploadRequest { CompanyName = "Co", UserID = 5, UserName = "u", FileName = file, Filepath = "/up/" + file });
            Assert.Equal("Co|5|u|/up/" + file, Sql($"SELECT CONCAT_WS('|', CompanyName, UserID, UserName, Filepath) FROM OrderUploads WHERE FileName = '{file}'"));
            int batch = orders.GetBatchNo();
            int id = orders.InsertFulfillmentOrders(new FullfillmentOrderRequest { Trn_Id = file, ItemName = "Mug", Quantity = 2, UnitNetPrice = 4.5m, OrderDate = new DateTime(2024, 1, 2), BatchNo = batch });
            Assert.Equal($"{file}|Mug|2|4.50|{batch}", Sql($"SELECT CONCAT_WS('|', Trn_Id, ItemName, Quantity, UnitNetPrice, BatchNo) FROM OrderUploadRequests WHERE ID = {id}"));
            // Inserting a row with batch number batch makes the next GetBatchNo return batch + 1.
            Assert.Equal(batch + 1, orders.GetBatchNo());
        }

        [Fact]
        public void Reports_FilterBySeedDomainCampaignAndDates()
        {
            const string dom = "ordershop.test";
            int campaign = Id("SELECT CampaignId FROM Campaigns WHERE CampaignName = 'Order Campaign'");
            DateTime day = new DateTime(2024, 5, 10, 18, 0, 0);
            // The same 18:00 timestamp as both start and end still returns the seed order's 3
            // rows, and the next day returns none.
            Assert.Equal(3, orders.GetUserCampaignOrderDetails(day, day, campaign, dom, "order.olivia", "Order Shop").Rows.Count);
            Assert.Equal(0, orders.GetUserCampaignOrderDetails(day.AddDays(1), null, null, dom, null, "Order Shop").Rows.Count);
            var act = orders.GetUserActivityReport(null, null, campaign, dom, null, null, null).Rows[0];
            Assert.Equal(new object[] { "order.olivia", 1, 4, 230m }, new[] { act["UserName"], act["OrderCount"], act["ItemCount"], act["TotalAmount"] });
            var uc = orders.GetUserCampaignReport(null, null, campaign, null, "order.olivia", null, null).Rows[0];
            Assert.Equal(new object[] { 500m, 230m }, new[] { uc["InitialReward"], uc["UsedAmount"] });
            var budget = orders.GetBudgetReport(campaign, null).Rows[0];
            // Remaining amount is budget minus used amount: 1000 − 230 = 770.
            Assert.Equal(new object[] { 1000m, 230m, 770m }, new[] { budget["Budget"], budget["UsedAmount"], budget["RemainingAmount"] });
            var usage = orders.GetCampaignUsageReport(null, dom).Rows[0];
            Assert.Equal(new object[] { 1, 1, 4 }, new[] { usage["CampaignUsers"], usage["OrderCount"], usage["ItemCount"] });
            Assert.Equal("order.olivia", orders.GetUserManagementReport(null, null, campaign, dom, "Order Shop", null).Rows.Cast<DataRow>().Single()["UserName"]);
            Assert.Equal("ORD-SEED-1-1", orders.GetOrderFulfilment(day, day, "Pending").Rows.Cast<DataRow>().Single()["SuborderNumber"]);
            Assert.Equal(0, orders.GetOrderFulfilment(day, day, "Delivered").Rows.Count);
            Assert.Equal(3, orders.GetActivityOrderDetails(SeedOrder).Rows.Count);
            // The parent shop is listed before its child shop.
            Assert.Equal(new object[] { "Order Shop", "Order Child Shop" }, orders.MisReportMailToAdmin(dom).Rows.Cast<DataRow>().Select(r => r["ClientName"]));
            Assert.Equal(230m, orders.GetDetailsMisReport().Select("ClientName = 'Order Shop'").Single()["TotalAmount"]);
        }
    }
}
