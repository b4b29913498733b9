/*
 * Turns a DataSet of order rows and related child tables into a list of Order models, one per row
 * of the Orders table. ProcessDataSet maps each row's columns onto an Order, either fully or in a
 * slim profit-only form, then counts its items and takes one of two paths. The search path
 * attaches lightweight suborder and item lists. The other path picks the pricing rules valid on
 * the order date, passes them with the order's child rows to the Suborders and OrderItems
 * builders, and then totals amounts, VAT and profit figures from the items they return. Child rows
 * are matched to an order by filtering on OrderID, CustomerID or the chosen rule's ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using Models;
using Newtonsoft.Json;
using CommonDLL;

namespace DataLayer
{
    public partial class Orders : BaseClass
    {
        /// <summary>
        /// Builds one Order per row of ds.Tables["Orders"], keeping the table's row order.
        /// onlyProfitData picks the slim mapping and isOrdersSearch picks the lightweight path;
        /// otherwise full pricing and profit data are computed. onlyUnauthorisedOrders decides
        /// whether AuthorisationErrorMessage is read, and deletedOrders marks every returned order
        /// as deleted. suborders decides whether items are split between Suborders and top-level
        /// OrderItems. excludeISPsFromProfit drops internal-stock items from the profit sums except
        /// cost price. A non-null adminCustomerID removes internal profit figures before returning.
        /// </summary>
        public List<Models.Order> ProcessDataSet(DataSet ds, bool suborders, bool onlyUnauthorisedOrders, bool isOrdersSearch, bool deletedOrders, int? adminCustomerID, bool onlyProfitData, bool includeCostPrice, bool excludeISPsFromProfit)
        {
            // Turns a percentage into a fraction in the VAT step further down, so a VATPercentage
            // of 25 becomes 25 / 100 = 0.25.
            int percentDivisor = 100;

            // Orders are added in the same order as the source rows; an Orders table with no rows
            // gives an empty list rather than null.
            List<Models.Order> list = new List<Models.Order>();

            // The Orders table must be present. Every column read below must also exist, or the
            // row indexer throws.
            foreach (DataRow r in ds.Tables["Orders"].Rows)
            {
                // Assigned in exactly one of the two branches below, so the later code sees either
                // the full or the slim form of the order.
                Models.Order o;
                // The full mapping reads every order, customer, invoice, delivery, payment and
                // parent-customer column. The slim mapping reads only what the profit figures
                // need.
                if (!onlyProfitData)
                {
                    // Nullable columns are checked against DBNull and become null. Plain
                    // .ToString() and Convert.ToString on a DBNull value both give an empty
                    // string, so the unchecked text columns come back as "" when empty.
                    // VATPercentage and UserDiscountPercentage become 0 instead of null when the
                    // column is empty. isDeleted is forced to true whenever deletedOrders is set.
                    // OrderFileURL is the FilesURL40 app setting followed by "/Orders/" and the
                    // file name, so a file "a.pdf" gives the setting plus "/Orders/a.pdf".
                    // ePayAmmount is read as an int and widened to decimal.
                    o = new Models.Order
                    {
                        OrderID = (int)r["OrderID"],
                        OrderCreationDate = (DateTime)r["OrderCreationDate"],
                        OrderIdManual = r["OrderIdManual"].ToString(),
                        OrderStatusID = (int)r["OrderStatusID"],
                        OrderStatusCode = r["OrderStatusCode"].ToString(),
                        OrderStatus = r["OrderStatus"].ToString(),
                        OrderStatusDate = (DateTime)r["OrderStatusDate"],
                        PaymentAuthorizationStatusID = r["PaymentAuthorizationStatusID"] == DBNull.Value ? null : (int?)r["PaymentAuthorizationStatusID"],
                        PaymentAuthorizationStatusCode = r["PaymentAuthorizationStatusCode"] != DBNull.Value ? r["PaymentAuthorizationStatusCode"].ToString() : null,
                        PaymentAuthorizationStatusName = r["PaymentAuthorizationStatusName"] != DBNull.Value ? r["PaymentAuthorizationStatusName"].ToString() : null,
                        CustomerID = (int)r["CustomerID"],
                        CustomerName = r["CustomerName"].ToString(),
                        CustomerCompanyName = r["CustomerCompanyName"].ToString(),
                        CustomerAddress = r["CustomerAddress"].ToString(),
                        CustomerCity = r["CustomerCity"].ToString(),
                        CustomerPostalCode = r["CustomerPostalCode"].ToString(),
                        CustomerCountry = r["CustomerCountry"].ToString(),
                        CustomerLogoURL = r["CustomerImageName"] != DBNull.Value ? r["CustomerImageName"].ToString() : null,
                        CustomerContactNumber = r["CustomerContactNumber"].ToString(),
                        CustomerContactEmail = r["CustomerContactEmail"].ToString(),
                        domainName = r["CustomerDomainName"].ToString(),
                        CustomerCountryName = r["CustomerCountryName"].ToString(),
                        CustomerVAT = r["CustomerVAT"].ToString(),
                        CustomerBankName = r["CustomerBankName"].ToString(),
                        CustomerAccountNumber = r["CustomerAccountNumber"].ToString(),
                        CustomerIbanNumber = r["CustomerIbanNumber"].ToString(),
                        CustomerSwiftNumber = r["CustomerSwiftNumber"].ToString(),
                        OrderConfirmationOnlyForISPs = (bool)r["OrderConfirmationOnlyForISPs"],
                        UserID = r["UserID"] == DBNull.Value ? null : (int?)r["UserID"],
                        UserName = r["UserName"].ToString(),
                        CompanyName = r["CompanyName"].ToString(),
                        Purchaseorderno = r["Purchaseorderno"].ToString(),
                        ShopDetailsName = r["ShopDetailsName"].ToString(),
                        UserDepartment = r["UserDepartment"].ToString(),
                        InvoiceRecipient = r["InvoiceRecipient"].ToString(),
                        InvoiceAddress = r["InvoiceAddress"].ToString(),
                        InvoiceAddress2 = Convert.ToString(r["InvoiceAddress2"]),
                        InvoiceAddress3 = Convert.ToString(r["InvoiceAddress3"]),
                        InvoiceCity = r["InvoiceCity"].ToString(),
                        InvoicePostalCode = r["InvoicePostalCode"].ToString(),
                        InvoiceCountry = r["InvoiceCountry"].ToString(),
                        InvoiceCountryName = r["InvoiceCountryName"].ToString(),
                        UserCompanyName = r["UserCompanyName"].ToString(),
                        PhoneNumber = r["PhoneNumber"].ToString(),
                        Email = r["Email"].ToString(),
                        InvoiceRecipientEmail = r["InvoiceRecipientEmail"].ToString(),
                        DeliveryRecipient = r["DeliveryRecipient"].ToString(),
                        DeliveryAddress = r["DeliveryAddress"].ToString(),
                        DeliveryAddress2 = Convert.ToString(r["DeliveryAddress2"]),
                        DeliveryAddress3 = Convert.ToString(r["DeliveryAddress3"]),
                        DeliveryCity = r["DeliveryCity"].ToString(),
                        DeliveryPostalCode = r["DeliveryPostalCode"].ToString(),
                        DeliveryCountry = r["DeliveryCountry"].ToString(),
                        DeliveryCountryName = r["DeliveryCountryName"].ToString(),
                        DeliveryCompanyName = r["DeliveryCompanyName"].ToString(),
                        DeliveryPhoneNumber = r["DeliveryPhoneNumber"].ToString(),
                        DeliveryEmail = Convert.ToString(r["DeliveryEmail"]),
                        DeliveryInstructions = r["DeliveryInstructions"] != DBNull.Value ? r["DeliveryInstructions"].ToString() : null,
                        VAT = r["VAT"].ToString(),
                        Comment = r["Comment"].ToString(),
                        PaymentTypeID = r["PaymentTypeID"] == DBNull.Value ? null : (int?)r["PaymentTypeID"],
                        PaymentTypeCode = r["PaymentTypeCode"] != DBNull.Value ? r["PaymentTypeCode"].ToString() : null,
                        PaymentTypeName = r["PaymentTypeName"] != DBNull.Value ? r["PaymentTypeName"].ToString() : null,
                        isPaymentReceived = r["isPaymentReceived"] == DBNull.Value ? null : (bool?)r["isPaymentReceived"],
                        PaymentTermID = r["PaymentTermID"] == DBNull.Value ? null : (int?)r["PaymentTermID"],
                        PaymentTermName = r["PaymentTermName"] != DBNull.Value ? r["PaymentTermName"].ToString() : null,
                        OrderAmount = r["OrderAmount"] == DBNull.Value ? null : (decimal?)r["OrderAmount"],
                        CurrencyID = r["CurrencyID"] == DBNull.Value ? null : (int?)r["CurrencyID"],
                        CurrencyCode = r["CurrencyCode"] != DBNull.Value ? r["CurrencyCode"].ToString() : null,
                        VATPercentage = r["VATPercentage"] != DBNull.Value ? (double?)r["VATPercentage"] : 0,
                        LanguageCode = r["LanguageCode"].ToString(),
                        InternalNote = r["InternalNote"].ToString(),
                        AuthorisationErrorMessage = onlyUnauthorisedOrders ? r["AuthorisationErrorMessage"].ToString() : null,
                        OrderFileName = r["OrderFileName"] != DBNull.Value ? r["OrderFileName"].ToString() : null,
                        OrderFileURL = r["OrderFileName"] == DBNull.Value ? null : System.Configuration.ConfigurationManager.AppSettings["FilesURL40"] + "/Orders/" + (string)r["OrderFileName"],
                        ePayTxnID = r["ePayTxnID"] != DBNull.Value ? r["ePayTxnID"].ToString() : null,
                        ePayOrderID = r["ePayOrderID"] != DBNull.Value ? r["ePayOrderID"].ToString() : null,
                        ePayAmmount = r["ePayAmmount"] == DBNull.Value ? null : (decimal?)(int?)r["ePayAmmount"],
                        ePayCurrency = r["ePayCurrency"] == DBNull.Value ? null : (int?)r["ePayCurrency"],
                        ePayDate = r["ePayDate"] != DBNull.Value ? r["ePayDate"].ToString() : null,
                        ePayTime = r["ePayTime"] != DBNull.Value ? r["ePayTime"].ToString() : null,
                        ePayTxnFee = r["ePayTxnFee"] == DBNull.Value ? null : (int?)r["ePayTxnFee"],
                        ePayPaymentType = r["ePayPaymentType"] == DBNull.Value ? null : (int?)r["ePayPaymentType"],
                        ePayCardNo = r["ePayCardNo"] != DBNull.Value ? r["ePayCardNo"].ToString() : null,
                        ePayFraud = r["ePayFraud"] == DBNull.Value ? null : (int?)r["ePayFraud"],
                        ePayPayerCountry = r["ePayPayerCountry"] != DBNull.Value ? r["ePayPayerCountry"].ToString() : null,
                        ePayIssuerCountry = r["ePayIssuerCountry"] != DBNull.Value ? r["ePayIssuerCountry"].ToString() : null,
                        ePayHash = r["ePayHash"] != DBNull.Value ? r["ePayHash"].ToString() : null,
                        LN31ID = r["LN31ID"] == DBNull.Value ? null : (int?)r["LN31ID"],
                        LastUpdateDate = r["LastUpdateDate"] != DBNull.Value ? (DateTime?)r["LastUpdateDate"] : null,
                        LastUpdatedByUserID = r["LastUpdatedByUserID"] != DBNull.Value ? (int?)r["LastUpdatedByUserID"] : null,
                        LastUpdatedByUserName = r["LastUpdatedByUserName"] != DBNull.Value ? r["LastUpdatedByUserName"].ToString() : null,
                        isDeleted = (bool)r["isDeleted"] || deletedOrders,
                        isInternalOrder = (bool)r["isInternalOrder"],
                        ParentCustomerID = r["ParentCustomerID"] == DBNull.Value ? null : (int?)r["ParentCustomerID"],
                        ParentCustomerAddress = r["ParentCustomerAddress"] != DBNull.Value ? r["ParentCustomerAddress"].ToString() : null,
                        ParentCustomerCity = r["ParentCustomerCity"] != DBNull.Value ? r["ParentCustomerCity"].ToString() : null,
                        ParentCustomerVAT = r["ParentCustomerVAT"] != DBNull.Value ? r["ParentCustomerVAT"].ToString() : null,
                        ParentCustomerContactNumber = r["ParentCustomerContactNumber"] != DBNull.Value ? r["ParentCustomerContactNumber"].ToString() : null,
                        ParentCustomerContactEmail = r["ParentCustomerContactEmail"] != DBNull.Value ? r["ParentCustomerContactEmail"].ToString() : null,
                        ParentCustomerImageName = r["ParentCustomerImageName"] != DBNull.Value ? r["ParentCustomerImageName"].ToString() : null,
                        ParentCustomerBankName = r["ParentCustomerBankName"] != DBNull.Value ? r["ParentCustomerBankName"].ToString() : null,
                        ParentCustomerAccountNumber = r["ParentCustomerAccountNumber"] != DBNull.Value ? r["ParentCustomerAccountNumber"].ToString() : null,
                        ParentCustomerIbanNumber = r["ParentCustomerIbanNumber"] != DBNull.Value ? r["ParentCustomerIbanNumber"].ToString() : null,
                        ParentCustomerSwiftNumber = r["ParentCustomerSwiftNumber"] != DBNull.Value ? r["ParentCustomerSwiftNumber"].ToString() : null,
                        UserBudgetID = r["UserBudgetID"] == DBNull.Value ? null : (int?)r["UserBudgetID"],
                        UserBudgetAmount = r["UserBudgetAmount"] == DBNull.Value ? null : (decimal?)r["UserBudgetAmount"],
                        UserActiveBudgetID = r["UserActiveBudgetID"] == DBNull.Value ? null : (int?)r["UserActiveBudgetID"],
                        isSocialMediaSharingEnabled = (bool)r["isSocialMediaSharingEnabled"],
                        CustomerTheme = r["CustomerTheme"].ToString(),
                        CustomerContactPerson = r["CustomerContactPerson"].ToString(),
                        AdjustedAmount = r["AdjustedAmount"] == DBNull.Value ? null : (decimal?)r["AdjustedAmount"],
                        UserEmail = r["UserEmail"].ToString(),
                        UserPhoneNumber = r["UserPhoneNumber"].ToString(),
                        UserDiscountPercentage = r["UserDiscountPercentage"] == DBNull.Value ? 0 : (double?)r["UserDiscountPercentage"],
                        EANNumber = r["EANNumber"] != DBNull.Value ? r["EANNumber"].ToString() : null,
                        CustomerSalesEmail = r["CustomerSalesEmail"].ToString(),
                        CustomerSupportEmail = r["CustomerSupportEmail"].ToString(),
                        CustomerSalesLinkEmail = r["CustomerSalesLinkEmail"].ToString(),
                        ParentCustomerSalesEmail = r["ParentCustomerSalesEmail"] != DBNull.Value ? r["ParentCustomerSalesEmail"].ToString() : null,
                        ParentCustomerSupportEmail = r["ParentCustomerSupportEmail"] != DBNull.Value ? r["ParentCustomerSupportEmail"].ToString() : null,
                        ParentCustomerSalesLinkEmail = r["ParentCustomerSalesLinkEmail"] != DBNull.Value ? r["ParentCustomerSalesLinkEmail"].ToString() : null,
                        CustomerWebsite = r["CustomerWebsite"].ToString(),
                        ParentCustomerWebsite = r["ParentCustomerWebsite"] != DBNull.Value ? r["ParentCustomerWebsite"].ToString() : null,
                        EmailForInvoices = r["EmailForInvoices"].ToString(),
                        RemainingCapturableAmount = r["RemainingCapturableAmount"] != DBNull.Value ? (decimal?)r["RemainingCapturableAmount"] : null,
                        InvoicePhoneNumber = r["InvoicePhoneNumber"] == DBNull.Value ? null : r["InvoicePhoneNumber"].ToString(),
                        TotalItemsCount = r["TotalItemsCount"] != DBNull.Value ? (int?)r["TotalItemsCount"] : null,
                        PackingType = r["PackingType"] == DBNull.Value ? null : r["PackingType"].ToString(),
                        DeliveryAddressType = r["DeliveryAddressType"] == DBNull.Value ? null : r["DeliveryAddressType"].ToString(),
                    };
                    // An order counts as a consumer (B2C) order unless both UserCompanyName and
                    // DeliveryCompanyName are filled in and VAT is also filled in. For example,
                    // both company names set but VAT blank gives true. Both names and VAT set
                    // gives false. One blank company name gives true whatever VAT holds.
                    o.isConsumerOrder = !(!string.IsNullOrWhiteSpace(o.UserCompanyName) && !string.IsNullOrWhiteSpace(o.DeliveryCompanyName)) || string.IsNullOrWhiteSpace(o.VAT);
                    // Starts every fully mapped order with the link visible; only the full-pricing
                    // path below can switch it to hidden.
                    o.hideOrderConfirmationLink = false;
                }
                else
                {
                    // Only IDs, status, customer, parent customer, payment type, currency, VAT
                    // percentage and two names are filled. The other properties keep their
                    // defaults. This includes isConsumerOrder, which is left unset here and which
                    // the search path reads with .Value.
                    o = new Models.Order
                    {
                        OrderID = (int)r["OrderID"],
                        OrderCreationDate = (DateTime)r["OrderCreationDate"],
                        OrderIdManual = r["OrderIdManual"].ToString(),
                        OrderStatusID = (int)r["OrderStatusID"],
                        OrderStatusCode = r["OrderStatusCode"].ToString(),
                        CustomerID = (int)r["CustomerID"],
                        CustomerName = r["CustomerName"].ToString(),
                        ParentCustomerID = r["ParentCustomerID"] == DBNull.Value ? null : (int?)r["ParentCustomerID"],
                        PaymentTypeID = r["PaymentTypeID"] == DBNull.Value ? null : (int?)r["PaymentTypeID"],
                        CurrencyID = r["CurrencyID"] == DBNull.Value ? null : (int?)r["CurrencyID"],
                        CurrencyCode = r["CurrencyCode"] != DBNull.Value ? r["CurrencyCode"].ToString() : null,
                        VATPercentage = r["VATPercentage"] != DBNull.Value ? (double?)r["VATPercentage"] : 0,
                        UserCompanyName = r["UserCompanyName"].ToString(),
                        InvoiceRecipient = r["InvoiceRecipient"].ToString(),
                    };
                }

                // Counts every OrderItems row of this order, including items that belong to
                // suborders. It does not count only the top-level items attached later. The filter
                // string is built from the integer OrderID, e.g. "OrderID = 42".
                o.NumberOfOrderItems = ds.Tables["OrderItems"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])).Count();

                // The search path builds simple item and suborder lists only. It selects no
                // pricing rules and computes no totals or OrderProfit, so those properties stay
                // unset for search results.
                if (isOrdersSearch)
                {
                    // Reads isConsumerOrder with .Value, so this path relies on the full mapping
                    // above having set it.
                    if (o.isConsumerOrder.Value)
                    {
                        // The marker is added to the displayed manual ID itself, so "1234" becomes
                        // "1234 - B2C order". Anything reading OrderIdManual from a search result
                        // sees the suffix.
                        o.OrderIdManual += " - B2C order";
                    }

                    if (suborders)
                    {
                        // Gets this order's Suborders rows together with all of its OrderItems
                        // rows, so the suborder builder can match items to suborders.
                        o.Suborders = new Suborders().ProcessSimpleOrderDataRows(
                            ds.Tables["Suborders"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                            ds.Tables["OrderItems"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])));
                    }

                    // In suborders mode, only items with a null SuborderID stay at the top level.
                    // Items already placed under a suborder are therefore not listed or counted
                    // twice.
                    o.OrderItems = new OrderItems().ProcessSimpleOrderDataRows(
                        ds.Tables["OrderItems"].Select(string.Format("OrderID = {0}" + (suborders ? " AND SuborderID IS NULL" : ""), (int)r["OrderID"])));
                }
                else
                {
                    // Supplier profit rules are read by the order's customer, not by the order.
                    // Only one rule is kept below: the first whose ValidFrom..ValidTo window
                    // contains OrderCreationDate, with both ends inclusive.
                    var customerProfits = ds.Tables["SupplierProfit"].Select(string.Format("CustomerID = {0}", o.CustomerID));
                    var supplierProfits = new SupplierProfits().ProcessOrdersDataRows(customerProfits, null);
                    if (supplierProfits != null && supplierProfits.Any())
                    {
                        // Keeps rules valid on the creation date. For example, a rule valid from 1
                        // to 31 March applies to an order created on 31 March but not to one
                        // created on 1 April.
                        supplierProfits = supplierProfits.Where(x => x.ValidFrom <= o.OrderCreationDate && x.ValidTo >= o.OrderCreationDate).ToList();
                    }
                    // Stays null when the customer has no rule or none covers the date. The null
                    // is then passed on to the item builders.
                    SupplierProfit sp = null;
                    if (supplierProfits != null && supplierProfits.Any())
                    {
                        // When several windows overlap, the first rule in the filtered list wins.
                        // Its order follows the rows returned by ProcessOrdersDataRows.
                        sp = supplierProfits.First();

                        // Rates are matched by the chosen rule's SupplierProfitID. Field<int>
                        // requires that column to hold a non-null integer.
                        var supplierProfitRates = ds.Tables["SupplierProfitRates"].Select().Where(x => x.Field<int>("SupplierProfitID") == sp.SupplierProfitID);
                        if (supplierProfitRates != null && supplierProfitRates.Any())
                        {
                            // Rates are attached to the chosen rule object only when at least one
                            // matching row exists; otherwise its SupplierProfitRates is left
                            // untouched.
                            sp.SupplierProfitRates = new SupplierProfits().ProcessSupplierProfitRatesDataRows(supplierProfitRates);
                        }
                    }

                    // Same selection as for supplier profit: rules for the customer, restricted to
                    // those whose window contains the creation date, and the first one kept.
                    var lnc_customerProfits = ds.Tables["LinkNetworkCommission"].Select(string.Format("CustomerID = {0}", o.CustomerID));
                    var linkNetworkCommissions = new LinkNetworkCommissions().ProcessOrdersDataRows(lnc_customerProfits, null);
                    if (linkNetworkCommissions != null && linkNetworkCommissions.Any())
                    {
                        linkNetworkCommissions = linkNetworkCommissions.Where(x => x.ValidFrom <= o.OrderCreationDate && x.ValidTo >= o.OrderCreationDate).ToList();
                    }
                    LinkNetworkCommission lnc = null;
                    if (linkNetworkCommissions != null && linkNetworkCommissions.Any())
                    {
                        // The first valid commission rule is used, and its rates are matched by
                        // LinkNetworkCommissionID.
                        lnc = linkNetworkCommissions.First();

                        var linkNetworkCommissionRates = ds.Tables["LinkNetworkCommissionRates"].Select().Where(x => x.Field<int>("LinkNetworkCommissionID") == lnc.LinkNetworkCommissionID);
                        if (linkNetworkCommissionRates != null && linkNetworkCommissionRates.Any())
                        {
                            lnc.LinkNetworkCommissionRates = new LinkNetworkCommissions().ProcessLinkNetworkCommissionRatesDataRows(linkNetworkCommissionRates);
                        }
                    }

                    // The parent customer's fee is looked up only when the order has a parent
                    // customer; otherwise pcf stays null.
                    CustomerFee pcf = null;
                    if (r["ParentCustomerID"] != DBNull.Value)
                    {
                        // A parent fee is stored under the parent's CustomerID and names this
                        // customer as ChildCustomerID. This is how it differs from the customer's
                        // own fee rows below.
                        var ppc_customerProfits = ds.Tables["CustomerFee"].Select(string.Format("CustomerID = {0} AND ChildCustomerID = {1}", (int)r["ParentCustomerID"], (int)r["CustomerID"]));
                        var parentCustomerFees = new CustomerFees().ProcessOrdersDataRows(ppc_customerProfits, null);
                        if (parentCustomerFees != null && parentCustomerFees.Any())
                        {
                            // Uses the same inclusive date-window rule as the other pricing rules,
                            // keeping the first match.
                            parentCustomerFees = parentCustomerFees.Where(x => x.ValidFrom <= o.OrderCreationDate && x.ValidTo >= o.OrderCreationDate).ToList();
                        }
                        if (parentCustomerFees != null && parentCustomerFees.Any())
                        {
                            pcf = parentCustomerFees.First();

                            var parentCustomerFeeRates = ds.Tables["CustomerFeeRates"].Select().Where(x => x.Field<int>("CustomerFeeID") == pcf.CustomerFeeID);
                            if (parentCustomerFeeRates != null && parentCustomerFeeRates.Any())
                            {
                                pcf.CustomerFeeRates = new CustomerFees().ProcessCustomerFeeRatesDataRows(parentCustomerFeeRates);
                            }
                        }
                    }
                    // The customer's own fee rows are those with no ChildCustomerID. This stops a
                    // fee this customer charges its own child customers from being picked up here.
                    var cf_customerProfits = ds.Tables["CustomerFee"].Select(string.Format("CustomerID = {0} AND ChildCustomerID IS NULL", o.CustomerID));
                    var customerFees = new CustomerFees().ProcessOrdersDataRows(cf_customerProfits, null);
                    if (customerFees != null && customerFees.Any())
                    {
                        customerFees = customerFees.Where(x => x.ValidFrom <= o.OrderCreationDate && x.ValidTo >= o.OrderCreationDate).ToList();
                    }
                    CustomerFee cf = null;
                    if (customerFees != null && customerFees.Any())
                    {
                        // The first own-fee rule valid on the creation date; its rates are matched
                        // by CustomerFeeID in the shared CustomerFeeRates table.
                        cf = customerFees.First();

                        var customerFeeRates = ds.Tables["CustomerFeeRates"].Select().Where(x => x.Field<int>("CustomerFeeID") == cf.CustomerFeeID);
                        if (customerFeeRates != null && customerFeeRates.Any())
                        {
                            cf.CustomerFeeRates = new CustomerFees().ProcessCustomerFeeRatesDataRows(customerFeeRates);
                        }
                    }
                    
                    // Row sets for tables that may be missing from the DataSet. Each one stays
                    // null when its table is missing, and the builders below receive that null.
                    IEnumerable<DataRow> pp_od = null, po_od = null, pgc_od = null, ol_od = null, olc_od = null, oif_od = null, ois_od = null, oisp_od = null, usp_od = null;

                    // A missing table is detected by the null the DataTableCollection indexer
                    // returns for an unknown name. These tables are optional for this path.
                    if (ds.Tables["ProductProperties"] != null) pp_od = ds.Tables["ProductProperties"].Select(string.Format("OrderID = {0}", (int)r["OrderID"]));
                    if (ds.Tables["ProductOptions"] != null) po_od = ds.Tables["ProductOptions"].Select(string.Format("OrderID = {0}", (int)r["OrderID"]));
                    if (ds.Tables["ProductGovernmentalCosts"] != null) pgc_od = ds.Tables["ProductGovernmentalCosts"].Select(string.Format("OrderID = {0}", (int)r["OrderID"]));
                    if (ds.Tables["OrderLogos"] != null) ol_od = ds.Tables["OrderLogos"].Select(string.Format("OrderID = {0}", (int)r["OrderID"]));
                    if (ds.Tables["OrderLogoColors"] != null) olc_od = ds.Tables["OrderLogoColors"].Select(string.Format("OrderID = {0}", (int)r["OrderID"]));
                    if (ds.Tables["OrderItemFiles"] != null) oif_od = ds.Tables["OrderItemFiles"].Select(string.Format("OrderID = {0}", (int)r["OrderID"]));
                    if (ds.Tables["OrderItemStates"] != null) ois_od = ds.Tables["OrderItemStates"].Select(string.Format("OrderID = {0}", (int)r["OrderID"]));
                    if (ds.Tables["OrderItemStateOptions"] != null) oisp_od = ds.Tables["OrderItemStateOptions"].Select(string.Format("OrderID = {0}", (int)r["OrderID"]));
                    if (ds.Tables["UPSShipment"] != null) usp_od = ds.Tables["UPSShipment"].Select(string.Format("OrderID = {0}", (int)r["OrderID"]));

                    // In suborders mode, the Suborders and the top-level OrderItems receive the
                    // same per-order child row sets and pricing rules. The two builders therefore
                    // price items in the same way.
                    if (suborders)
                    {
                        // ProductAdditionalCosts, ProductAdditionalCostsOptions and the
                        // ProductionLine tables are read without a presence check. The DataSet
                        // must contain them whenever this path runs. PaymentTypeID and
                        // OrderStatusID are cast to int, so both must hold values here.
                        o.Suborders = new Suborders().
                            ProcessOrderDataRows(
                                ds.Tables["Suborders"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                ds.Tables["OrderItems"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                pp_od, po_od,
                                ds.Tables["ProductAdditionalCosts"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                ds.Tables["ProductAdditionalCostsOptions"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                pgc_od,
                                ol_od, olc_od, oif_od,
                                ds.Tables["ProductionLines"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                ds.Tables["ProductionLinePrices"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                ds.Tables["ProductionLinePrintPrices"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                ds.Tables["ProductionLinePriceSupplierProfits"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                ds.Tables["ProductionLinePriceLinkNetworkCommissions"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                ds.Tables["ProductionLinePriceCustomerFees"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                ois_od, oisp_od,
                                r["ParentCustomerID"] == DBNull.Value ? null : (int?)r["ParentCustomerID"],
                                (int)r["CustomerID"],
                                sp, lnc, pcf, cf,
                                o.VATPercentage,
                                r["CustomerSupplierID"] == DBNull.Value ? null : (int?)r["CustomerSupplierID"],
                                false,
                                (int)o.PaymentTypeID, (int)o.OrderStatusID, o.UserDiscountPercentage);

                        // Transport handling and transport costs are summed over all suborders and
                        // passed through Utils.LinkRound.
                        o.TotalSuborderHandlingCost = Utils.LinkRound(o.Suborders.Sum(so => so.SuborderTransportationHandlingCost));
                        o.TotalSuborderTransportationCost = Utils.LinkRound(o.Suborders.Sum(so => so.SuborderTransportationCost));
                    }

                    // Items are priced with the chosen sp, lnc, pcf and cf rules, the order's VAT
                    // percentage and the user's discount. This builder returns the OrderItemProfit
                    // values that the order-level sums below depend on.
                    o.OrderItems = new OrderItems().
                            ProcessOrderDataRows(
                                ds.Tables["OrderItems"].Select(string.Format("OrderID = {0}" + (suborders ? " AND SuborderID IS NULL" : ""), (int)r["OrderID"])),
                                pp_od, po_od,
                                ds.Tables["ProductAdditionalCosts"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                ds.Tables["ProductAdditionalCostsOptions"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                pgc_od,
                                ol_od, olc_od, oif_od,
                                ds.Tables["ProductionLines"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                ds.Tables["ProductionLinePrices"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                ds.Tables["ProductionLinePrintPrices"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                ds.Tables["ProductionLinePriceSupplierProfits"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                ds.Tables["ProductionLinePriceLinkNetworkCommissions"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                ds.Tables["ProductionLinePriceCustomerFees"].Select(string.Format("OrderID = {0}", (int)r["OrderID"])),
                                ois_od, oisp_od,
                                r["ParentCustomerID"] == DBNull.Value ? null : (int?)r["ParentCustomerID"],
                                (int)r["CustomerID"],
                                sp, lnc, pcf, cf,
                                o.VATPercentage,
                                r["CustomerSupplierID"] == DBNull.Value ? null : (int?)r["CustomerSupplierID"],
                                (int)o.PaymentTypeID, (int)o.OrderStatusID, o.UserDiscountPercentage);

                    // The order is express if any top-level item is express. Suborder items are
                    // checked only when none are, and the result stays false when neither list has
                    // an express item.
                    o.isExpressOrder = o.OrderItems.Where(oi => oi.isExpressOrder.Value).Select(oi => oi.OrderItemID).Count() > 0;
                    if (!o.isExpressOrder.Value)
                    {
                        if (o.Suborders != null)
                        {
                            o.isExpressOrder = o.Suborders.SelectMany(sub => sub.OrderItems, (sub, oi) => new { sub, oi }).Where(a => a.oi.isExpressOrder.Value).Select(a => a.oi.OrderItemID).Count() > 0;
                        }
                    }

                    // The button is shown only when every top-level item has a UserResponse.
                    // Because the test is Count <= 0, an order with no top-level items also shows
                    // it. Suborder items are not considered.
                    o.ShowApproveOrderButton = o.OrderItems.Where(oi => !oi.UserResponse.HasValue).Select(oi => oi.OrderItemID).Count() <= 0;

                    // The confirmation link is hidden only when the customer restricts
                    // confirmations to internal stock products, suborders mode is off, and no
                    // top-level item is an internal stock product.
                    if (o.OrderConfirmationOnlyForISPs != null && o.OrderConfirmationOnlyForISPs == true && suborders == false && o.OrderItems.Where(oi => oi.isInternalStockProduct).Count() == 0)
                    {
                        o.hideOrderConfirmationLink = true;
                    }

                    // Shipment data is attached only when the UPSShipment table exists; otherwise
                    // UPSShipment keeps its default.
                    if (usp_od != null)
                        o.UPSShipment = new OrderItemStates().ProcessUPSShipmentDataRows(usp_od);

                    // OrderProfit adds up the per-item OrderItemProfit values of both top-level
                    // items and suborder items. Each item must therefore come back from the
                    // builders with an OrderItemProfit.
                    o.OrderProfit = new OrderProfit();

                    o.OrderProfit.OrderID = o.OrderID;
                    o.OrderProfit.CurrencyID = o.CurrencyID;
                    o.OrderProfit.CurrencyCode = o.CurrencyCode;
                    o.OrderProfit.VATPercentage = o.VATPercentage;
                    // Cost price sums every item, with no ISP filter. The net and WithVAT fields
                    // start equal, and VAT is added to the WithVAT field later only when a VAT
                    // percentage applies.
                    o.OrderProfit.CostPriceAmount = o.OrderProfit.CostPriceAmountWithVAT = o.OrderItems.Sum(oi => oi.OrderItemProfit.CostPriceAmount) + (o.Suborders == null ? 0 : o.Suborders.SelectMany(sub => sub.OrderItems, (sub, oi) => new { sub, oi }).Sum(a => a.oi.OrderItemProfit.CostPriceAmount));
                    // When excludeISPsFromProfit is set, internal stock products are left out. For
                    // example, items with supplier profit 10 and 5, where the 5 belongs to an ISP,
                    // give 15 without the flag and 10 with it.
                    o.OrderProfit.SupplierProfitAmount = o.OrderProfit.SupplierProfitAmountWithVAT = o.OrderItems.Where(oi => !excludeISPsFromProfit || !oi.isInternalStockProduct).Sum(oi => oi.OrderItemProfit.SupplierProfitAmount) + (o.Suborders == null ? 0 : o.Suborders.SelectMany(sub => sub.OrderItems, (sub, oi) => new { sub, oi }).Where(a => !excludeISPsFromProfit || !a.oi.isInternalStockProduct).Sum(a => a.oi.OrderItemProfit.SupplierProfitAmount));
                    o.OrderProfit.LinkNetworkCommissionAmount = o.OrderProfit.LinkNetworkCommissionAmountWithVAT = o.OrderItems.Where(oi => !excludeISPsFromProfit || !oi.isInternalStockProduct).Sum(oi => oi.OrderItemProfit.LinkNetworkCommissionAmount) + (o.Suborders == null ? 0 : o.Suborders.SelectMany(sub => sub.OrderItems, (sub, oi) => new { sub, oi }).Where(a => !excludeISPsFromProfit || !a.oi.isInternalStockProduct).Sum(a => a.oi.OrderItemProfit.LinkNetworkCommissionAmount));
                    // Parent customer fees are summed only for orders with a parent customer.
                    // Without one, both parent fee fields keep whatever value a new OrderProfit
                    // holds.
                    if (o.ParentCustomerID != null)
                    {
                        o.OrderProfit.ParentCustomerFeeAmount = o.OrderProfit.ParentCustomerFeeAmountWithVAT = o.OrderItems.Where(oi => !excludeISPsFromProfit || !oi.isInternalStockProduct).Sum(oi => oi.OrderItemProfit.ParentCustomerFeeAmount) + (o.Suborders == null ? 0 : o.Suborders.SelectMany(sub => sub.OrderItems, (sub, oi) => new { sub, oi }).Where(a => !excludeISPsFromProfit || !a.oi.isInternalStockProduct).Sum(a => a.oi.OrderItemProfit.ParentCustomerFeeAmount));
                    }
                    // Uses the same ISP rule as supplier profit and commission; the customer's own
                    // fee is summed for all orders.
                    o.OrderProfit.CustomerFeeAmount = o.OrderProfit.CustomerFeeAmountWithVAT = o.OrderItems.Where(oi => !excludeISPsFromProfit || !oi.isInternalStockProduct).Sum(oi => oi.OrderItemProfit.CustomerFeeAmount) + (o.Suborders == null ? 0 : o.Suborders.SelectMany(sub => sub.OrderItems, (sub, oi) => new { sub, oi }).Where(a => !excludeISPsFromProfit || !a.oi.isInternalStockProduct).Sum(a => a.oi.OrderItemProfit.CustomerFeeAmount));

                    // These sums cover only top-level items; suborder amounts, which include their
                    // transport cost, are added further down.
                    o.OrderCurrentAmount = o.OrderItems.Sum(oi => oi.OrderItemAmount);
                    o.OrderCurrentAmountWithVAT = o.OrderItems.Sum(oi => oi.OrderItemAmountWithVAT);
                    // AdjustedAmount changes only the WithVAT total, in either direction. For
                    // example, 500.00 with VAT and an adjustment of -20.00 gives 480.00, while
                    // OrderCurrentAmount stays at its net sum. A null or zero adjustment leaves
                    // the total as it is.
                    if(o.AdjustedAmount != null && o.AdjustedAmount != 0){
                        if(o.AdjustedAmount.Value > 0){
                            o.OrderCurrentAmountWithVAT = o.OrderCurrentAmountWithVAT + o.AdjustedAmount;
                        }
                        if(o.AdjustedAmount.Value < 0){
                            o.OrderCurrentAmountWithVAT = o.OrderCurrentAmountWithVAT + o.AdjustedAmount;
                        }
                    }
                    // Rejected items are left out using isRejected.Value, so every top-level item
                    // must carry a rejection flag.
                    o.OrderCurrentAmountWithoutRejectedItems = o.OrderItems.Where(oi => !oi.isRejected.Value).Sum(oi => oi.OrderItemAmount);
                    o.OrderCurrentAmountWithVATWithoutRejectedItems = o.OrderItems.Where(oi => !oi.isRejected.Value).Sum(oi => oi.OrderItemAmountWithVAT);
                    // Amounts of top-level internal stock product items only, net and with VAT.
                    o.OrderCurrentAmountISPs = o.OrderItems.Where(oi => oi.isInternalStockProduct).Sum(oi => oi.OrderItemAmount);
                    o.OrderCurrentAmountWithVATISPs = o.OrderItems.Where(oi => oi.isInternalStockProduct).Sum(oi => oi.OrderItemAmountWithVAT);
                    if (o.Suborders != null)
                    {
                        // Each suborder adds its amount including transport cost. These suborder
                        // amounts are added unchanged to the "without rejected items" totals too,
                        // so rejected items inside suborders are not removed here.
                        o.OrderCurrentAmount = o.OrderCurrentAmount + o.Suborders.Sum(s => s.SuborderAmountWithTransportationCost);
                        o.OrderCurrentAmountWithVAT = o.OrderCurrentAmountWithVAT + o.Suborders.Sum(s => s.SuborderAmountWithTransportationCostAndVAT);
                        o.OrderCurrentAmountWithoutRejectedItems = o.OrderCurrentAmountWithoutRejectedItems + o.Suborders.Sum(s => s.SuborderAmountWithTransportationCost);
                        o.OrderCurrentAmountWithVATWithoutRejectedItems = o.OrderCurrentAmountWithVATWithoutRejectedItems + o.Suborders.Sum(s => s.SuborderAmountWithTransportationCostAndVAT);
                        // A suborder counts toward the ISP totals when its first item is an
                        // internal stock product. This relies on each suborder having at least one
                        // item.
                        o.OrderCurrentAmountISPs = o.OrderCurrentAmountISPs + o.Suborders.Where(s => s.OrderItems[0].isInternalStockProduct).Sum(s => s.SuborderAmountWithTransportationCost);
                        o.OrderCurrentAmountWithVATISPs = o.OrderCurrentAmountWithVATISPs + o.Suborders.Where(s => s.OrderItems[0].isInternalStockProduct).Sum(s => s.SuborderAmountWithTransportationCostAndVAT);
                    }

                    // Reset first so these fields read 0 when no VAT percentage applies.
                    o.OrderCurrentVATAmount = 0;
                    o.OrderCurrentVATAmountWithoutRejectedItems = 0;
                    o.OrderCurrentVATAmountISPs = 0;
                    // Each WithVAT profit figure is raised by VATPercentage / percentDivisor.
                    // For example, 80.00 at 25 becomes 80.00 + 80.00 * 25 / 100 = 100.00. The
                    // order VAT amounts are differences, e.g. 125.00 with VAT minus 100.00 without
                    // gives 25.00. When VATPercentage is null or 0, the WithVAT profit figures
                    // stay equal to their net values and the three VAT amounts stay 0.
                    if (o.VATPercentage != null && o.VATPercentage > 0)
                    {
                        // The VAT amount is the gap between the gross and net totals, so it also
                        // absorbs AdjustedAmount. For example, 125.00 with VAT plus a +5.00
                        // adjustment over 100.00 net gives 30.00.
                        o.OrderCurrentVATAmount = o.OrderCurrentAmountWithVAT - o.OrderCurrentAmount;
                        o.OrderCurrentVATAmountWithoutRejectedItems = o.OrderCurrentAmountWithVATWithoutRejectedItems - o.OrderCurrentAmountWithoutRejectedItems;
                        o.OrderCurrentVATAmountISPs = o.OrderCurrentAmountWithVATISPs - o.OrderCurrentAmountISPs;

                        //     add VAT to the profit amounts
                        o.OrderProfit.CostPriceAmountWithVAT = o.OrderProfit.CostPriceAmountWithVAT + o.OrderProfit.CostPriceAmountWithVAT * (decimal)o.VATPercentage.Value / percentDivisor;
                        o.OrderProfit.SupplierProfitAmountWithVAT = o.OrderProfit.SupplierProfitAmountWithVAT + o.OrderProfit.SupplierProfitAmountWithVAT * (decimal)o.VATPercentage.Value / percentDivisor;
                        o.OrderProfit.LinkNetworkCommissionAmountWithVAT = o.OrderProfit.LinkNetworkCommissionAmountWithVAT + o.OrderProfit.LinkNetworkCommissionAmountWithVAT * (decimal)o.VATPercentage.Value / percentDivisor;
                        // The parent fee gets VAT only when a parent exists, which matches the
                        // condition under which it was summed.
                        if (o.ParentCustomerID != null)
                        {
                            o.OrderProfit.ParentCustomerFeeAmountWithVAT = o.OrderProfit.ParentCustomerFeeAmountWithVAT + o.OrderProfit.ParentCustomerFeeAmountWithVAT * (decimal)o.VATPercentage.Value / percentDivisor;
                        }
                        o.OrderProfit.CustomerFeeAmountWithVAT = o.OrderProfit.CustomerFeeAmountWithVAT + o.OrderProfit.CustomerFeeAmountWithVAT * (decimal)o.VATPercentage.Value / percentDivisor;
                    }

                    //     round amounts for display
                    o.OrderProfit.CostPriceAmount = Math.Round(o.OrderProfit.CostPriceAmount.Value, 2);
                    // Math.Round with two decimals uses .NET's default to-even rule at midpoints,
                    // so 2.345 becomes 2.34 and 2.355 becomes 2.36. Every value rounded here must
                    // be non-null, because .Value is read.
                    o.OrderProfit.CostPriceAmountWithVAT = Math.Round(o.OrderProfit.CostPriceAmountWithVAT.Value, 2);
                    o.OrderProfit.SupplierProfitAmount = Math.Round(o.OrderProfit.SupplierProfitAmount.Value, 2);
                    o.OrderProfit.SupplierProfitAmountWithVAT = Math.Round(o.OrderProfit.SupplierProfitAmountWithVAT.Value, 2);
                    o.OrderProfit.LinkNetworkCommissionAmount = Math.Round(o.OrderProfit.LinkNetworkCommissionAmount.Value, 2);
                    o.OrderProfit.LinkNetworkCommissionAmountWithVAT = Math.Round(o.OrderProfit.LinkNetworkCommissionAmountWithVAT.Value, 2);
                    // Parent fee fields are rounded only when they were filled; otherwise they are
                    // left as created.
                    if (o.ParentCustomerID != null)
                    {
                        o.OrderProfit.ParentCustomerFeeAmount = Math.Round(o.OrderProfit.ParentCustomerFeeAmount.Value, 2);
                        o.OrderProfit.ParentCustomerFeeAmountWithVAT = Math.Round(o.OrderProfit.ParentCustomerFeeAmountWithVAT.Value, 2);
                    }
                    // Net and WithVAT fields are rounded separately after VAT is added. The
                    // WithVAT value is therefore not recomputed from the rounded net value.
                    o.OrderProfit.CustomerFeeAmount = Math.Round(o.OrderProfit.CustomerFeeAmount.Value, 2);
                    o.OrderProfit.CustomerFeeAmountWithVAT = Math.Round(o.OrderProfit.CustomerFeeAmountWithVAT.Value, 2);

                    // A null adminCustomerID keeps every profit figure, while any non-null value
                    // removes the internal ones. The order totals and customer fee figures are not
                    // touched either way.
                    if (adminCustomerID != null)
                    {
                        //     for a customer admin, hide cost price, supplier profits and network commissions; hide parent customer fees unless the admin is the parent customer
                        o.OrderProfit.CostPriceAmountWithVAT = o.OrderProfit.CostPriceAmount = null;
                        o.OrderProfit.SupplierProfitAmountWithVAT = o.OrderProfit.SupplierProfitAmount = null;
                        o.OrderProfit.LinkNetworkCommissionAmountWithVAT = o.OrderProfit.LinkNetworkCommissionAmount = null;
                        // delete cost price, line profits for each item
                        o.OrderItems.Select(x =>
                        {
                            x.OrderItemProfit.CostPriceAmount = null;
                            x.OrderItemProfit.ProductPriceSupplierProfitPercentage = null;
                            x.OrderItemProfit.PrintPriceSupplierProfitPercentage = null;
                            x.OrderItemProfit.SupplierProfitAmount = null;
                            x.OrderItemProfit.ProductPriceLinkNetworkCommissionPercentage = null;
                            x.OrderItemProfit.PrintPriceLinkNetworkCommissionPercentage = null;
                            x.OrderItemProfit.LinkNetworkCommissionAmount = null;
                            return x;
                        }).ToList();
                        if (o.Suborders != null)
                        {
                            foreach (var so in o.Suborders)
                            {
                                // Suborder items hold their own OrderItemProfit objects and are
                                // cleared one suborder at a time with the same set of fields as
                                // the top-level items.
                                so.OrderItems.Select(x =>
                                {
                                    x.OrderItemProfit.CostPriceAmount = null;
                                    x.OrderItemProfit.ProductPriceSupplierProfitPercentage = null;
                                    x.OrderItemProfit.PrintPriceSupplierProfitPercentage = null;
                                    x.OrderItemProfit.SupplierProfitAmount = null;
                                    x.OrderItemProfit.ProductPriceLinkNetworkCommissionPercentage = null;
                                    x.OrderItemProfit.PrintPriceLinkNetworkCommissionPercentage = null;
                                    x.OrderItemProfit.LinkNetworkCommissionAmount = null;
                                    return x;
                                }).ToList();
                            }
                        }

                        // Parent fee data is removed unless the admin viewing the order is the
                        // order's parent customer. For example, an admin with ID 7 viewing a child
                        // order whose ParentCustomerID is 7 keeps the parent fees, while any other
                        // admin loses them.
                        if (o.ParentCustomerID != null && adminCustomerID != o.ParentCustomerID)
                        {
                            o.OrderProfit.ParentCustomerFeeAmountWithVAT = o.OrderProfit.ParentCustomerFeeAmount = null;
                            o.OrderItems.Select(x =>
                            {
                                x.OrderItemProfit.ProductPriceParentCustomerFeePercentage = null;
                                x.OrderItemProfit.PrintPriceParentCustomerFeePercentage = null;
                                x.OrderItemProfit.ParentCustomerFeeAmount = null;
                                return x;
                            }).ToList();
                            if (o.Suborders != null)
                            {
                                foreach (var so in o.Suborders)
                                {
                                    so.OrderItems.Select(x =>
                                    {
                                        x.OrderItemProfit.ProductPriceParentCustomerFeePercentage = null;
                                        x.OrderItemProfit.PrintPriceParentCustomerFeePercentage = null;
                                        x.OrderItemProfit.ParentCustomerFeeAmount = null;
                                        return x;
                                    }).ToList();
                                }
                            }
                        }
                    }
                }
                // Every row adds exactly one order whichever path ran. A lookup that finds no
                // rules or items leaves the related fields null or empty but does not skip the
                // order.
                list.Add(o);
            }
            return list;
        }

    }
}
