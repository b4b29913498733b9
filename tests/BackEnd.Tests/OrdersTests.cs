/*
 * Unit-tests Orders.ProcessDataSet without a database. BuildDataSet builds an in-memory DataSet
 * shaped like the order query's result, with one order, its items, a suborder and the rate tables,
 * and Process runs it and takes the single resulting Order. One test checks the totals and profit
 * amounts derived from these rows; the other checks which cost and profit values are nulled for an
 * admin customer and which survive.
 */
using System;
using System.Data;
using System.Linq;
using DataLayer;
using Xunit;

namespace BackEnd.Tests
{
    public class OrdersTests
    {
        // The other columns that the full order record (onlyProfitData false) reads. All stay empty
        // except the flags, the status date and AdjustedAmount.
        const string FullOrderColumns =
            "OrderStatus,OrderStatusDate,PaymentAuthorizationStatusID,PaymentAuthorizationStatusCode," +
            "PaymentAuthorizationStatusName,CustomerCompanyName,CustomerAddress,CustomerCity,CustomerPostalCode," +
            "CustomerCountry,CustomerImageName,CustomerContactNumber,CustomerContactEmail,CustomerDomainName," +
            "CustomerCountryName,CustomerVAT,CustomerBankName,CustomerAccountNumber,CustomerIbanNumber," +
            "CustomerSwiftNumber,OrderConfirmationOnlyForISPs,UserID,UserName,CompanyName,Purchaseorderno," +
            "ShopDetailsName,UserDepartment,InvoiceAddress,InvoiceAddress2,InvoiceAddress3,InvoiceCity," +
            "InvoicePostalCode,InvoiceCountry,InvoiceCountryName,PhoneNumber,Email,InvoiceRecipientEmail," +
            "DeliveryRecipient,DeliveryAddress,DeliveryAddress2,DeliveryAddress3,DeliveryCity,DeliveryPostalCode," +
            "DeliveryCountry,DeliveryCountryName,DeliveryCompanyName,DeliveryPhoneNumber,DeliveryEmail," +
            "DeliveryInstructions,VAT,Comment,PaymentTypeCode,PaymentTypeName,isPaymentReceived,PaymentTermID," +
            "PaymentTermName,OrderAmount,LanguageCode,InternalNote,AuthorisationErrorMessage,OrderFileName," +
            "ePayTxnID,ePayOrderID,ePayAmmount,ePayCurrency,ePayDate,ePayTime,ePayTxnFee,ePayPaymentType," +
            "ePayCardNo,ePayFraud,ePayPayerCountry,ePayIssuerCountry,ePayHash,LN31ID,LastUpdateDate," +
            "LastUpdatedByUserID,LastUpdatedByUserName,isDeleted,isInternalOrder,ParentCustomerAddress," +
            "ParentCustomerCity,ParentCustomerVAT,ParentCustomerContactNumber,ParentCustomerContactEmail," +
            "ParentCustomerImageName,ParentCustomerBankName,ParentCustomerAccountNumber,ParentCustomerIbanNumber," +
            "ParentCustomerSwiftNumber,UserBudgetID,UserBudgetAmount,UserActiveBudgetID," +
            "isSocialMediaSharingEnabled,CustomerTheme,CustomerContactPerson,AdjustedAmount,UserEmail," +
            "UserPhoneNumber,UserDiscountPercentage,EANNumber,CustomerSalesEmail,CustomerSupportEmail," +
            "CustomerSalesLinkEmail,ParentCustomerSalesEmail,ParentCustomerSupportEmail," +
            "ParentCustomerSalesLinkEmail,CustomerWebsite,ParentCustomerWebsite,EmailForInvoices," +
            "RemainingCapturableAmount,InvoicePhoneNumber,TotalItemsCount,PackingType,DeliveryAddressType";

        // Order 1 of customer 5 (parent 7), VAT 25%: top-level item 10 (100 + 20 print, cost 60),
        // rejected ISP item 12 (8, cost 4), suborder 3 with item 11 (40, cost 30) and transport 10,
        // AdjustedAmount -5.
        // Supplier profit: an expired agreement (50%) listed before the valid one (10% / 5% print).
        static DataSet BuildDataSet()
        {
            var ds = new DataSet();
            DateTime from = new DateTime(2024, 1, 1), to = new DateTime(2024, 12, 31);
            // Add takes each column's type from the first row, so these literals fix the types:
            // IDs are int, VATPercentage is double, and money is decimal.
            Add(ds, "Orders", "OrderID,OrderCreationDate,OrderIdManual,OrderStatusID,OrderStatusCode,CustomerID,CustomerName,ParentCustomerID,PaymentTypeID,CurrencyID,CurrencyCode,VATPercentage,UserCompanyName,InvoiceRecipient,CustomerSupplierID",
                new object[] { 1, new DateTime(2024, 6, 15), "O-1", 1, "NEW", 5, "Shop", 7, 1, 1, "DKK", 25.0, "", "", 1 });
            var order = ds.Tables["Orders"];
            // The full-record columns are typed object, so any value fits, and they start as
            // DBNull.
            foreach (var c in FullOrderColumns.Split(','))
                order.Columns.Add(c, typeof(object));
            foreach (var c in new[] { "OrderConfirmationOnlyForISPs", "isDeleted", "isInternalOrder", "isSocialMediaSharingEnabled" })
                order.Rows[0][c] = false;
            order.Rows[0]["OrderStatusDate"] = new DateTime(2024, 6, 15);
            order.Rows[0]["AdjustedAmount"] = -5m;
            // The suborder item goes first because its int SuborderID sets the column type; a
            // leading DBNull would have typed the column as DBNull. Item 12 is both internal stock
            // and rejected.
            Add(ds, "OrderItems", "OrderID,SuborderID,OrderItemID,isInternalStockProduct,isRejected,isExpressOrder,UserResponse,ProductPriceAmount,PrintPriceAmount,CostPriceAmount",
                new object[] { 1, 3, 11, false, false, false, true, 40m, 0m, 30m },
                new object[] { 1, DBNull.Value, 10, false, false, false, true, 100m, 20m, 60m },
                new object[] { 1, DBNull.Value, 12, true, true, false, true, 8m, 0m, 4m });
            Add(ds, "Suborders", "OrderID,SuborderID,SuborderTransportationCost,SuborderTransportationHandlingCost", new object[] { 1, 3, 10m, 2m });
            Add(ds, "SupplierProfit", "CustomerID,SupplierProfitID,ValidFrom,ValidTo",
                new object[] { 5, 1, new DateTime(2023, 1, 1), new DateTime(2023, 12, 31) }, new object[] { 5, 2, from, to });
            Add(ds, "SupplierProfitRates", "SupplierProfitID,ProductPricePercentage,PrintPricePercentage",
                new object[] { 1, 50.0, 50.0 }, new object[] { 2, 10.0, 5.0 });
            Add(ds, "LinkNetworkCommission", "CustomerID,LinkNetworkCommissionID,ValidFrom,ValidTo", new object[] { 5, 1, from, to });
            Add(ds, "LinkNetworkCommissionRates", "LinkNetworkCommissionID,ProductPricePercentage,PrintPricePercentage", new object[] { 1, 2.0, 2.0 });
            // Fee 1 is the parent's (customer 7) on child 5, fee 2 is customer 5's own; the DBNull
            // row comes second for the same typing reason as the items.
            Add(ds, "CustomerFee", "CustomerID,ChildCustomerID,CustomerFeeID,ValidFrom,ValidTo",
                new object[] { 7, 5, 1, from, to }, new object[] { 5, DBNull.Value, 2, from, to });
            Add(ds, "CustomerFeeRates", "CustomerFeeID,ProductPricePercentage,PrintPricePercentage",
                new object[] { 1, 3.0, 3.0 }, new object[] { 2, 1.0, 1.0 });
            // These tables exist only with an int OrderID column and no rows.
            foreach (var t in new[] { "ProductAdditionalCosts", "ProductAdditionalCostsOptions", "ProductionLines", "ProductionLinePrices", "ProductionLinePrintPrices",
                "ProductionLinePriceSupplierProfits", "ProductionLinePriceLinkNetworkCommissions", "ProductionLinePriceCustomerFees" })
                Add(ds, t, "OrderID");
            return ds;
        }

        /// <summary>
        /// Types each column from the first row's value, or as int when no rows are given; the rows
        /// must list values in column order.
        /// </summary>
        static void Add(DataSet ds, string name, string columns, params object[][] rows)
        {
            var t = ds.Tables.Add(name);
            var names = columns.Split(',');
            for (int i = 0; i < names.Length; i++)
                t.Columns.Add(names[i], rows.Length > 0 ? rows[0][i].GetType() : typeof(int));
            foreach (var r in rows)
                t.Rows.Add(r);
        }

        static Models.Order Process(int? adminCustomerID, bool onlyProfitData = true)
        {
            // The positional flags are passed as given; only the admin customer ID and
            // onlyProfitData vary, and Single requires exactly one order in the result.
            return new Orders().ProcessDataSet(BuildDataSet(), true, false, false, false, adminCustomerID, onlyProfitData, false, false).Single();
        }

        [Fact]
        public void ProcessDataSet_SumsItemsSubordersVATAndProfits()
        {
            // onlyProfitData false makes the full order record, with all of FullOrderColumns, part
            // of the result.
            var o = Process(null, false);
            Assert.Equal(178m, o.OrderCurrentAmount);              // 120 + 8 + (40 + 10 transport)
            Assert.Equal(217.5m, o.OrderCurrentAmountWithVAT);     // 222.5 with VAT, adjusted once by -5
            // VAT is taken after the adjustment: 217.5 − 178 = 39.5.
            Assert.Equal(39.5m, o.OrderCurrentVATAmount);
            // 178 minus the rejected item's 8.
            Assert.Equal(170m, o.OrderCurrentAmountWithoutRejectedItems);
            Assert.Equal(8m, o.OrderCurrentAmountISPs);
            Assert.Equal(10m, o.TotalSuborderTransportationCost);
            // Cost prices 60 + 30 + 4; transport adds no cost.
            Assert.Equal(94m, o.OrderProfit.CostPriceAmount);
            Assert.Equal(15.8m, o.OrderProfit.SupplierProfitAmount);   // 10 + 1 + 0.8 + 4, valid agreement only
            // 15.8 × 1.25 at 25% VAT.
            Assert.Equal(19.75m, o.OrderProfit.SupplierProfitAmountWithVAT);
            // Commission is 2% of the item prices including print, 100 + 20 + 40 + 8 = 168, giving
            // 3.36; transport is not part of the base.
            Assert.Equal(3.36m, o.OrderProfit.LinkNetworkCommissionAmount);
            // The parent fee is 3% of the same 168.
            Assert.Equal(5.04m, o.OrderProfit.ParentCustomerFeeAmount);
            // The customer's own fee is 1% of 168; with VAT, 1.68 × 1.25 = 2.1.
            Assert.Equal(1.68m, o.OrderProfit.CustomerFeeAmount);
            Assert.Equal(2.1m, o.OrderProfit.CustomerFeeAmountWithVAT);
        }

        [Theory]
        [InlineData(7)]  // the parent customer's admin keeps the parent fee
        [InlineData(5)]  // any other admin loses it
        public void ProcessDataSet_AdminHidesCostAndProfit(int adminCustomerID)
        {
            // onlyProfitData stays at its default of true here.
            var o = Process(adminCustomerID);
            // Checks both top-level items and suborder items, so no item keeps a hidden value.
            var items = o.OrderItems.Concat(o.Suborders.SelectMany(s => s.OrderItems)).ToList();
            Assert.Null(o.OrderProfit.CostPriceAmount);
            Assert.Null(o.OrderProfit.SupplierProfitAmountWithVAT);
            Assert.Null(o.OrderProfit.LinkNetworkCommissionAmount);
            Assert.All(items, oi => Assert.Null(oi.OrderItemProfit.SupplierProfitAmount));
            // The customer's own fee stays visible to either admin.
            Assert.Equal(1.68m, o.OrderProfit.CustomerFeeAmount);
            if (adminCustomerID == 7)
                Assert.Equal(5.04m, o.OrderProfit.ParentCustomerFeeAmount);
            else
            {
                Assert.Null(o.OrderProfit.ParentCustomerFeeAmount);
                Assert.All(items, oi => Assert.Null(oi.OrderItemProfit.ParentCustomerFeeAmount));
            }
        }
    }
}
