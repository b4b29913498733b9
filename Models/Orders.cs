/*
 * Data models for orders: the Order record with customer, invoice, delivery, payment and
 * parent-customer details, plus its suborders, items and per-item and per-order profit figures.
 * Dated rate agreements hold supplier profit, commission and customer fee percentages. Further
 * records carry UPS and DHL shipment data, notifications, pickup counts, upload tracking and
 * fulfillment file lines. No type contains logic. Amounts are decimal and percentages are double,
 * so any calculation that combines them must convert between the two.
 */
using System;
using System.Collections.Generic;

namespace Models
{
    /// <summary>
    /// One order as DataLayer.Orders builds it: the order row, its items and suborders, and the
    /// totals and profit figures computed from them.
    /// </summary>
    public class Order
    {
        /// <summary>
        /// Non-nullable fields such as OrderID, CustomerID and isDeleted default to 0 or false when
        /// not set, while nullable ones keep null for a missing value.
        /// </summary>
        public int OrderID { get; set; }
        public DateTime OrderCreationDate { get; set; }
        public string OrderIdManual { get; set; }
        public int OrderStatusID { get; set; }
        public string OrderStatusCode { get; set; }
        public string OrderStatus { get; set; }
        public DateTime OrderStatusDate { get; set; }
        public int? PaymentAuthorizationStatusID { get; set; }
        public string PaymentAuthorizationStatusCode { get; set; }
        public string PaymentAuthorizationStatusName { get; set; }
        public int CustomerID { get; set; }
        public string CustomerName { get; set; }
        public string CustomerCompanyName { get; set; }
        public string CustomerAddress { get; set; }
        public string CustomerCity { get; set; }
        public string CustomerPostalCode { get; set; }
        public string CustomerCountry { get; set; }
        public string CustomerLogoURL { get; set; }
        public string CustomerContactNumber { get; set; }
        public string CustomerContactEmail { get; set; }
        public string domainName { get; set; }
        public string CustomerCountryName { get; set; }
        public string CustomerVAT { get; set; }
        public string CustomerBankName { get; set; }
        public string CustomerAccountNumber { get; set; }
        public string CustomerIbanNumber { get; set; }
        public string CustomerSwiftNumber { get; set; }
        public bool? OrderConfirmationOnlyForISPs { get; set; }
        public int? UserID { get; set; }
        public string UserName { get; set; }
        public string CompanyName { get; set; }
        public string Purchaseorderno { get; set; }
        public string ShopDetailsName { get; set; }
        public string UserDepartment { get; set; }
        public string InvoiceRecipient { get; set; }
        public string InvoiceAddress { get; set; }
        public string InvoiceAddress2 { get; set; }
        public string InvoiceAddress3 { get; set; }
        public string InvoiceCity { get; set; }
        public string InvoicePostalCode { get; set; }
        public string InvoiceCountry { get; set; }
        public string InvoiceCountryName { get; set; }
        public string UserCompanyName { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string InvoiceRecipientEmail { get; set; }
        public string DeliveryRecipient { get; set; }
        public string DeliveryAddress { get; set; }
        public string DeliveryAddress2 { get; set; }
        public string DeliveryAddress3 { get; set; }
        public string DeliveryCity { get; set; }
        public string DeliveryPostalCode { get; set; }
        public string DeliveryCountry { get; set; }
        public string DeliveryCountryName { get; set; }
        public string DeliveryCompanyName { get; set; }
        public string DeliveryPhoneNumber { get; set; }
        public string DeliveryEmail { get; set; }
        public string DeliveryInstructions { get; set; }
        public string VAT { get; set; }
        public string Comment { get; set; }
        public int? PaymentTypeID { get; set; }
        public string PaymentTypeCode { get; set; }
        public string PaymentTypeName { get; set; }
        public bool? isPaymentReceived { get; set; }
        public int? PaymentTermID { get; set; }
        public string PaymentTermName { get; set; }
        /// <summary>
        /// A separate nullable amount; nothing here ties it to the OrderCurrent amounts below.
        /// </summary>
        public decimal? OrderAmount { get; set; }
        public int? CurrencyID { get; set; }
        public string CurrencyCode { get; set; }
        /// <summary>
        /// A double while the amounts are decimal, so combining them needs a cast such as
        /// (decimal)VATPercentage.
        /// </summary>
        public double? VATPercentage { get; set; }
        public string LanguageCode { get; set; }
        public string InternalNote { get; set; }
        public string AuthorisationErrorMessage { get; set; }
        public string OrderFileName { get; set; }
        public string OrderFileURL { get; set; }
        public string ePayTxnID { get; set; }
        public string ePayOrderID { get; set; }
        public decimal? ePayAmmount { get; set; }
        public int? ePayCurrency { get; set; }
        /// <summary>
        /// ePayDate and ePayTime are strings, not DateTime, so the model parses no dates. The
        /// amount, currency, fee and fraud values are nullable numbers.
        /// </summary>
        public string ePayDate { get; set; }
        public string ePayTime { get; set; }
        public int? ePayTxnFee { get; set; }
        public int? ePayPaymentType { get; set; }
        public string ePayCardNo { get; set; }
        public int? ePayFraud { get; set; }
        public string ePayPayerCountry { get; set; }
        public string ePayIssuerCountry { get; set; }
        public string ePayHash { get; set; }
        public int? LN31ID { get; set; }
        public DateTime? LastUpdateDate { get; set; }
        public int? LastUpdatedByUserID { get; set; }
        public string LastUpdatedByUserName { get; set; }
        public bool isDeleted { get; set; }
        public bool isInternalOrder { get; set; }
        /// <summary>
        /// ParentCustomerID is nullable, so an order need not have a parent customer, and then the
        /// ParentCustomer fields may all be null.
        /// </summary>
        public int? ParentCustomerID { get; set; }
        public string ParentCustomerAddress { get; set; }
        public string ParentCustomerCity { get; set; }
        public string ParentCustomerVAT { get; set; }
        public string ParentCustomerContactNumber { get; set; }
        public string ParentCustomerContactEmail { get; set; }
        public string ParentCustomerImageName { get; set; }
        public string ParentCustomerBankName { get; set; }
        public string ParentCustomerAccountNumber { get; set; }
        public string ParentCustomerIbanNumber { get; set; }
        public string ParentCustomerSwiftNumber { get; set; }
        public int? UserBudgetID { get; set; }
        public decimal? UserBudgetAmount { get; set; }
        public int? UserActiveBudgetID { get; set; }
        public bool isSocialMediaSharingEnabled { get; set; }
        public string CustomerTheme { get; set; }
        public string CustomerContactPerson { get; set; }
        public decimal? AdjustedAmount { get; set; }
        public string UserEmail { get; set; }
        public string UserPhoneNumber { get; set; }
        public double? UserDiscountPercentage { get; set; }
        public string EANNumber { get; set; }
        public string CustomerSalesEmail { get; set; }
        public string CustomerSupportEmail { get; set; }
        public string CustomerSalesLinkEmail { get; set; }
        public string ParentCustomerSalesEmail { get; set; }
        public string ParentCustomerSupportEmail { get; set; }
        public string ParentCustomerSalesLinkEmail { get; set; }
        public string CustomerWebsite { get; set; }
        public string ParentCustomerWebsite { get; set; }
        public string EmailForInvoices { get; set; }
        /// <summary>
        /// The same nullable amount also appears on OrderInternalNote.
        /// </summary>
        public decimal? RemainingCapturableAmount { get; set; }
        public string InvoicePhoneNumber { get; set; }
        public int? TotalItemsCount { get; set; }
        public string PackingType { get; set; }
        public string DeliveryAddressType { get; set; }
        public bool? isConsumerOrder { get; set; }
        public bool hideOrderConfirmationLink { get; set; }
        /// <summary>
        /// A plain int that this class does not keep equal to OrderItems.Count.
        /// </summary>
        public int NumberOfOrderItems { get; set; }
        /// <summary>
        /// Items appear both in OrderItems and in each Suborder's OrderItems; nothing here links
        /// the two lists.
        /// </summary>
        public List<Suborder> Suborders { get; set; }
        public List<OrderItem> OrderItems { get; set; }
        public decimal? TotalSuborderHandlingCost { get; set; }
        public decimal? TotalSuborderTransportationCost { get; set; }
        public bool? isExpressOrder { get; set; }
        public bool ShowApproveOrderButton { get; set; }
        /// <summary>
        /// A list, despite the singular property name.
        /// </summary>
        public List<UPSShipment> UPSShipment { get; set; }
        public OrderProfit OrderProfit { get; set; }
        /// <summary>
        /// The current-amount figures come with and without VAT, without rejected items, and for
        /// ISPs. Each is set on its own; for example, OrderCurrentAmountWithVAT is not computed
        /// from OrderCurrentAmount here.
        /// </summary>
        public decimal? OrderCurrentAmount { get; set; }
        public decimal? OrderCurrentAmountWithVAT { get; set; }
        public decimal? OrderCurrentAmountWithoutRejectedItems { get; set; }
        public decimal? OrderCurrentAmountWithVATWithoutRejectedItems { get; set; }
        public decimal? OrderCurrentAmountISPs { get; set; }
        public decimal? OrderCurrentAmountWithVATISPs { get; set; }
        public decimal? OrderCurrentVATAmount { get; set; }
        public decimal? OrderCurrentVATAmountWithoutRejectedItems { get; set; }
        public decimal? OrderCurrentVATAmountISPs { get; set; }
    }

    /// <summary>
    /// A part of an order with its own items and transportation cost.
    /// </summary>
    public class Suborder
    {
        public int SuborderID { get; set; }
        public List<OrderItem> OrderItems { get; set; }
        /// <summary>
        /// The suborder amounts are non-nullable decimals, so they are 0 when unset.
        /// </summary>
        public decimal SuborderTransportationCost { get; set; }
        public decimal SuborderTransportationHandlingCost { get; set; }
        /// <summary>
        /// Items amount plus SuborderTransportationCost.
        /// </summary>
        public decimal SuborderAmountWithTransportationCost { get; set; }
        /// <summary>
        /// Following the rule on the field above, items totalling 100.00 with a transportation cost
        /// of 15.00 give 115.00 there; this field is set separately.
        /// </summary>
        public decimal SuborderAmountWithTransportationCostAndVAT { get; set; }
    }

    public class OrderItem
    {
        public int OrderItemID { get; set; }
        public bool isInternalStockProduct { get; set; }
        /// <summary>
        /// isRejected, isExpressOrder and UserResponse are nullable, so null is a third state
        /// besides true and false.
        /// </summary>
        public bool? isRejected { get; set; }
        public bool? isExpressOrder { get; set; }
        public bool? UserResponse { get; set; }
        /// <summary>
        /// Two separate values; the class computes neither from the other.
        /// </summary>
        public decimal OrderItemAmount { get; set; }
        public decimal OrderItemAmountWithVAT { get; set; }
        public OrderItemProfit OrderItemProfit { get; set; }
    }

    /// <summary>
    /// Cost and profit figures of one item. Percentages are whole percent values (10 = 10%).
    /// </summary>
    public class OrderItemProfit
    {
        /// <summary>
        /// Under the whole-percent rule, a percentage of 10 applied to 200.00 gives 200.00 ×
        /// (decimal)10.0 / 100 = 20.00. The cast is needed because the percentages are double.
        /// Utils.LinkRound turns a result such as 12.345 into 12.35.
        /// </summary>
        public decimal? CostPriceAmount { get; set; }
        /// <summary>
        /// Supplier profit, commission and parent fee each have separate product-price and
        /// print-price percentages, matching the pairs in the rate classes.
        /// </summary>
        public double? ProductPriceSupplierProfitPercentage { get; set; }
        public double? PrintPriceSupplierProfitPercentage { get; set; }
        public decimal? SupplierProfitAmount { get; set; }
        public double? ProductPriceLinkNetworkCommissionPercentage { get; set; }
        public double? PrintPriceLinkNetworkCommissionPercentage { get; set; }
        public decimal? LinkNetworkCommissionAmount { get; set; }
        public double? ProductPriceParentCustomerFeePercentage { get; set; }
        public double? PrintPriceParentCustomerFeePercentage { get; set; }
        public decimal? ParentCustomerFeeAmount { get; set; }
        /// <summary>
        /// The only amount here with no percentage fields beside it.
        /// </summary>
        public decimal? CustomerFeeAmount { get; set; }
    }

    /// <summary>
    /// Cost and profit totals of one order.
    /// </summary>
    public class OrderProfit
    {
        /// <summary>
        /// Each figure has a WithVAT partner, and both are stored values rather than derived ones,
        /// so they are set separately.
        /// </summary>
        public int OrderID { get; set; }
        public int? CurrencyID { get; set; }
        public string CurrencyCode { get; set; }
        public double? VATPercentage { get; set; }
        public decimal? CostPriceAmount { get; set; }
        public decimal? CostPriceAmountWithVAT { get; set; }
        public decimal? SupplierProfitAmount { get; set; }
        public decimal? SupplierProfitAmountWithVAT { get; set; }
        public decimal? LinkNetworkCommissionAmount { get; set; }
        public decimal? LinkNetworkCommissionAmountWithVAT { get; set; }
        public decimal? ParentCustomerFeeAmount { get; set; }
        public decimal? ParentCustomerFeeAmountWithVAT { get; set; }
        public decimal? CustomerFeeAmount { get; set; }
        public decimal? CustomerFeeAmountWithVAT { get; set; }
    }

    /// <summary>
    /// A customer's supplier profit agreement, valid from ValidFrom to ValidTo inclusive.
    /// </summary>
    public class SupplierProfit
    {
        public int SupplierProfitID { get; set; }
        /// <summary>
        /// Both ends are required DateTime values, so an unset one defaults to DateTime.MinValue.
        /// </summary>
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
        /// <summary>
        /// Each rate pairs a product-price percentage with a print-price percentage.
        /// </summary>
        public List<SupplierProfitRate> SupplierProfitRates { get; set; }
    }

    public class SupplierProfitRate
    {
        public double ProductPricePercentage { get; set; }
        public double PrintPricePercentage { get; set; }
    }

    public class LinkNetworkCommission
    {
        /// <summary>
        /// Same shape as SupplierProfit: a validity range and a list of product and print rate
        /// pairs.
        /// </summary>
        public int LinkNetworkCommissionID { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
        public List<LinkNetworkCommissionRate> LinkNetworkCommissionRates { get; set; }
    }

    public class LinkNetworkCommissionRate
    {
        public double ProductPricePercentage { get; set; }
        public double PrintPricePercentage { get; set; }
    }

    /// <summary>
    /// A fee agreement: a customer's own fee, or (with a child customer) a parent customer's fee
    /// on its child shop's orders.
    /// </summary>
    public class CustomerFee
    {
        /// <summary>
        /// Same shape again: a validity range and a list of product and print percentage pairs.
        /// </summary>
        public int CustomerFeeID { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
        public List<CustomerFeeRate> CustomerFeeRates { get; set; }
    }

    public class CustomerFeeRate
    {
        public double ProductPricePercentage { get; set; }
        public double PrintPricePercentage { get; set; }
    }

    /// <summary>
    /// A stored UPS shipment of an order.
    /// </summary>
    public class UPSShipment
    {
        public string TransactionIdentifier { get; set; }
        public string SuborderNumber { get; set; }
        public string TransStatus { get; set; }
        /// <summary>
        /// Kept as text rather than bytes.
        /// </summary>
        public string GraphicImage { get; set; }
    }

    public class OrderItemTotalFee
    {
        /// <summary>
        /// Three non-nullable totals, each 0 when unset. TotalTransporationcost is used with its
        /// spelling as it stands.
        /// </summary>
        public decimal TotalCustomFee { get; set; }
        public decimal TotalShippingFee { get; set; }
        public decimal TotalTransporationcost { get; set; }
    }

    public class OrderInternalNote
    {
        public string InternalNote { get; set; }
        public decimal? RemainingCapturableAmount { get; set; }
    }

    public class OrderAuthorisationErrorMessage
    {
        public string AuthorisationErrorMessage { get; set; }
        public string ePayTxnID { get; set; }
        public decimal? ePayAmmount { get; set; }
        public int? ePayCurrency { get; set; }
        /// <summary>
        /// Nullable, so null is a third state besides true and false.
        /// </summary>
        public bool? restoreShoppingCartItems { get; set; }
    }

    public class OrderNotification
    {
        public int OrderNotificationID { get; set; }
        public int SuborderID { get; set; }
        public string NotificationMessage { get; set; }
        /// <summary>
        /// A DateTime does not enforce UTC; its Kind depends on how the value is set.
        /// </summary>
        public DateTime NotificationSentUTC { get; set; }
    }

    public class OrderNotificationAlarm
    {
        public int SuborderID { get; set; }
        public int OrderID { get; set; }
        public string SuborderNumber { get; set; }
        public DateTime DeliveryDate { get; set; }
        public string UserName { get; set; }
        public string CompanyName { get; set; }
        public string InvoiceCountryName { get; set; }
        public string DeliveryCountryName { get; set; }
        public int CustomerID { get; set; }
        public string CustomerName { get; set; }
        /// <summary>
        /// A plain int with no range enforced here.
        /// </summary>
        public int DaysToNotificationAlarm { get; set; }
        public bool IsNotificationSent { get; set; }
        /// <summary>
        /// Non-nullable here, unlike Order.TotalItemsCount.
        /// </summary>
        public int TotalItemsCount { get; set; }
    }

    public class PickupatWarehouseItems
    {
        public int ItemCount { get; set; }
        public int PickupatWarehouseCount { get; set; }
    }

    /// <summary>
    /// The parts of a UPS Shipping API response that are stored with the shipment.
    /// </summary>
    public class UPSShipmentResponse
    {
        /// <summary>
        /// The nested names follow the UPS Shipping API JSON layout: ShipmentResponse holds
        /// Response.ResponseStatus and ShipmentResults with charges, billing weight and the package
        /// label. A deserializer that matches by name can fill them, and renaming any property
        /// breaks that match.
        /// </summary>
        public UPSShipmentResponseBody ShipmentResponse { get; set; }
    }

    public class UPSShipmentResponseBody
    {
        public UPSResponse Response { get; set; }
        public UPSShipmentResults ShipmentResults { get; set; }
    }

    public class UPSResponse
    {
        public UPSCodeDescription ResponseStatus { get; set; }
    }

    public class UPSCodeDescription
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class UPSShipmentResults
    {
        public UPSShipmentCharges ShipmentCharges { get; set; }
        public UPSBillingWeight BillingWeight { get; set; }
        public UPSPackageResults PackageResults { get; set; }
    }

    public class UPSShipmentCharges
    {
        public UPSCharge TransportationCharges { get; set; }
    }

    public class UPSCharge
    {
        public string CurrencyCode { get; set; }
        /// <summary>
        /// MonetaryValue here and Weight below stay strings, as in the response, so they must be
        /// converted before any arithmetic.
        /// </summary>
        public string MonetaryValue { get; set; }
    }

    public class UPSBillingWeight
    {
        public string Weight { get; set; }
    }

    public class UPSPackageResults
    {
        public UPSShippingLabel ShippingLabel { get; set; }
    }

    public class UPSShippingLabel
    {
        public UPSCodeDescription ImageFormat { get; set; }
    }

    /// <summary>
    /// The part of a DHL shipment response that is stored with the shipment.
    /// </summary>
    public class DHLShipmentResponse
    {
        public DHLShipmentResponseBody ShipmentResponse { get; set; }
    }

    public class DHLShipmentResponseBody
    {
        /// <summary>
        /// A list, so a response with several labels keeps the format of each one.
        /// </summary>
        public List<DHLLabelImage> LabelImage { get; set; }
    }

    public class DHLLabelImage
    {
        public string LabelImageFormat { get; set; }
    }

    public class TrackUploadRequest
    {
        public string CompanyName { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// FileName and Filepath are separate strings; nothing here checks that they agree.
        /// </summary>
        public string Filepath { get; set; }
    }

    /// <summary>
    /// One line of an uploaded fulfillment order file.
    /// </summary>
    public class FullfillmentOrderRequest
    {
        /// <summary>
        /// Trn_Id, Po_Amt, Cust_Shp and similar names are used as they stand. The numeric and date
        /// fields are non-nullable, so a blank value cannot be held and becomes 0 or
        /// DateTime.MinValue unless the reader handles it.
        /// </summary>
        public string Trn_Id { get; set; }
        public int ProductId { get; set; }
        public int CategoryID { get; set; }
        public int CustomerID { get; set; }
        public string OrderNo { get; set; }
        public string RequestNo { get; set; }
        public string PurchaseOrderNumber { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string AddressFullName { get; set; }
        public string AddressContactNo { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Add3 { get; set; }
        public string Landmark { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Pincode { get; set; }
        public string TNI { get; set; }
        public string ItemCode { get; set; }
        public string ItemName { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// The unit prices, totals and Quantity are independent values; for example, nothing here
        /// computes Po_Amt from Quantity × UnitNetPrice.
        /// </summary>
        public decimal UnitNetPrice { get; set; }
        public decimal UnitNetShippingPrice { get; set; }
        public decimal Po_Amt { get; set; }
        public decimal Cust_Shp { get; set; }
        public decimal UnitMaxRetailPrice { get; set; }
        public decimal TotalRetailPriceIncludingTaxes { get; set; }
        public decimal Cust_Price { get; set; }
        public DateTime OrderDate { get; set; }
        public int UserID { get; set; }
        /// <summary>
        /// BatchNo is a non-nullable int, so 0 is what an unset batch holds.
        /// </summary>
        public int BatchNo { get; set; }
    }
}
