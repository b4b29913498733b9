/*
 * Plain data models for categories, products, price tiers and the links between products,
 * categories and customers, plus records for voucher data, gifting requests and category
 * comparisons. They hold no logic: DataLayer code fills and reads them. For example,
 * Products.createProduct reads a Product and its four lists, and Translations.ProcessDataRows
 * builds Translation objects. Nested lists form trees, such as Category.SubCategories holding
 * further Category objects. Every Action property defaults to ActionOptions.none until it is set.
 */
using System;
using System.Collections.Generic;

namespace Models
{
    /// <summary>
    /// What the procedures do with a row: its lowercase name goes into the Action column.
    /// </summary>
    public enum ActionOptions
    {
        /// <summary>
        /// none has the value 0, so it is the default of every Action property that is never
        /// assigned.
        /// </summary>
        none,
        /// <summary>
        /// The values are implicit (insert 1, update 2, delete 3, Create 4), so reordering the
        /// members changes the integer each one stands for.
        /// </summary>
        insert,
        update,
        delete,
        Create
    }

    /// <summary>
    /// T is the element type of ItemsCollection. Nothing in the class keeps TotalItemsCount in step
    /// with the list's length.
    /// </summary>
    public class BasePagingClass<T>
    {
        /// <summary>
        /// PageSize and PageIndex are plain ints, and no range is checked here.
        /// </summary>
        public int PageSize { get; set; }
        public int PageIndex { get; set; }
        public int TotalItemsCount { get; set; }
        public List<T> ItemsCollection { get; set; }
    }

    /// <summary>
    /// createProduct sends only LanguageCode, PropertyName and PropertyValue from each translation,
    /// while ProcessDataRows fills every field except Action.
    /// </summary>
    public class Translation
    {
        public int? TranslationID { get; set; }
        public int? LanguageID { get; set; }
        public string LanguageCode { get; set; }
        public int? ObjectID { get; set; }
        public string ObjectType { get; set; }
        public string PropertyName { get; set; }
        /// <summary>
        /// createProduct stores both null and "" as NULL, and ProcessDataRows reads NULL back as
        /// null, so an empty value comes back as null.
        /// </summary>
        public string PropertyValue { get; set; }
        public ActionOptions Action { get; set; }
    }

    /// <summary>
    /// Used as the element type of Category.Webshops.
    /// </summary>
    public class Customer
    {
        public int CustomerID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// SubCategories holds further Category objects, so one category can carry a whole tree.
    /// </summary>
    public class Category
    {
        public int CategoryID { get; set; }
        public string Name { get; set; }
        public int? ParentID { get; set; }
        public int? CustomerID { get; set; }
        public string ImageName { get; set; }
        public string ImageURL { get; set; }
        public string IconName { get; set; }
        public string IconURL { get; set; }
        /// <summary>
        /// Two separate counts; nothing here links them to each other or to any list.
        /// </summary>
        public int ProductsCount { get; set; }
        public int ProductsMainCount { get; set; }
        /// <summary>
        /// These flags are bool?, so null is a third state besides true and false.
        /// </summary>
        public bool? ExistsOnCustomerWebshop { get; set; }
        public bool? isDeleted { get; set; }
        public int? SupplierID { get; set; }
        public string SupplierCategoryID { get; set; }
        public int? TotalItemsCount { get; set; }
        public ActionOptions Action { get; set; }
        /// <summary>
        /// The lists stay null until they are assigned, so code that iterates them must set or
        /// check them first.
        /// </summary>
        public List<Translation> Translations { get; set; }
        public List<Customer> Webshops { get; set; }
        public List<Category> SubCategories { get; set; }
    }

    public class DeleteCategoriesResponse
    {
        public bool Status { get; set; }
        public string ResponseMessage { get; set; }
    }

    /// <summary>
    /// A short product form, shared by the CategoriesCompare lists and Folder.
    /// </summary>
    public class ProductPreview
    {
        public int ProductID { get; set; }
        public string ProductIdManual { get; set; }
        public string Name { get; set; }
        public string ImageName { get; set; }
        public string ImageURL { get; set; }
    }

    /// <summary>
    /// Compares two categories side by side: fields ending in 1 describe the first and fields
    /// ending in 2 the second. The count properties are independent ints, not derived from the
    /// lists, so whoever fills the object must keep them in step; for example, three entries in
    /// ProductsInBothCategories call for NumberOfProductsInBothCategories = 3.
    /// </summary>
    public class CategoriesCompare
    {
        public int CategoryID1 { get; set; }
        public int CustomerID1 { get; set; }
        public int CategoryID2 { get; set; }
        public int CustomerID2 { get; set; }
        public string CustomerName1 { get; set; }
        public string CategoryName1 { get; set; }
        public string CustomerName2 { get; set; }
        public string CategoryName2 { get; set; }
        public List<ProductPreview> Category1Products { get; set; }
        public List<ProductPreview> Category2Products { get; set; }
        public int Category1NumberOfProducts { get; set; }
        public int Category2NumberOfProducts { get; set; }
        public List<ProductPreview> ProductsOnlyInCategory1 { get; set; }
        public List<ProductPreview> ProductsOnlyInCategory2 { get; set; }
        public List<ProductPreview> ProductsInBothCategories { get; set; }
        public int NumberOfProductsOnlyInCategory1 { get; set; }
        public int NumberOfProductsOnlyInCategory2 { get; set; }
        public int NumberOfProductsInBothCategories { get; set; }
    }

    /// <summary>
    /// createProduct sends the CustomerID and CategoryID of each entry as one row of the categories
    /// table. The name fields and Action are not sent.
    /// </summary>
    public class Product_Category
    {
        public int CategoryID { get; set; }
        public string Name { get; set; }
        public string SubCategoryName { get; set; }
        /// <summary>
        /// Nullable; a null here adds a table row with no customer.
        /// </summary>
        public int? CustomerID { get; set; }
        public string CustomerName { get; set; }
        public ActionOptions Action { get; set; }
    }

    public class ProductPrintPrice
    {
    }

    /// <summary>
    /// createProduct sends MinimumQuantity, MaximumQuantity, Price and isFixedPrice as one table
    /// row. ProductPrintPrices and Action are not sent.
    /// </summary>
    public class ProductPrice
    {
        public int MinimumQuantity { get; set; }
        public int MaximumQuantity { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// Sent to the database as 1 or 0.
        /// </summary>
        public bool isFixedPrice { get; set; }
        public List<ProductPrintPrice> ProductPrintPrices { get; set; }
        public ActionOptions Action { get; set; }
    }

    /// <summary>
    /// createProduct sends only CustomerID, as a row of the categories table with an empty
    /// CategoryID.
    /// </summary>
    public class Customer_Product
    {
        public int CustomerID { get; set; }
        public ActionOptions Action { get; set; }
    }

    public class CreationError
    {
        public string Error { get; set; }
    }

    /// <summary>
    /// createProduct sends 14 of these scalar properties, SupplierID through isDeleted, together
    /// with the four lists. The others, such as the dimensions, stock figures and end dates, are
    /// not passed by it.
    /// </summary>
    public class Product
    {
        public int SupplierID { get; set; }
        /// <summary>
        /// createProduct sends this value as it is. GetProductIDManual returns a value of this
        /// kind, and GetProductID takes one as input.
        /// </summary>
        public string ProductIdManual { get; set; }
        public bool isImported { get; set; }
        /// <summary>
        /// createProduct stores empty or null as NULL here, and the same holds for HSCode,
        /// CountryOfOrigin and ImageName.
        /// </summary>
        public string UndersupplierProductID { get; set; }
        public bool VisibleOnLinkNetwork { get; set; }
        public int MinimumOrder { get; set; }
        public int MinimumProductionOrder { get; set; }
        public int DeliveryWeeksFrom { get; set; }
        public int DeliveryWeeksTo { get; set; }
        public string LinkToVideo { get; set; }
        public int PiecesPerUnit { get; set; }
        public bool FixedUnits { get; set; }
        /// <summary>
        /// Sizes and weights are doubles and counts are ints; the types fix no unit.
        /// </summary>
        public double UnitWeight { get; set; }
        public double UnitHeight { get; set; }
        public double UnitWidth { get; set; }
        public double UnitDepth { get; set; }
        public int UnitsPerCarton { get; set; }
        public double CartonWeight { get; set; }
        public double CartonHeight { get; set; }
        public double CartonWidth { get; set; }
        public double CartonDepth { get; set; }
        public int UnitsOnPallet { get; set; }
        public int CurrencyID { get; set; }
        public int PrintPricesCurrencyID { get; set; }
        /// <summary>
        /// The dates are nullable, so null means no date is set.
        /// </summary>
        public DateTime? VisibleDate { get; set; }
        public DateTime? DiscontinuedDate { get; set; }
        public DateTime? UpdateReminderDate { get; set; }
        public bool AllowOrderSketch { get; set; }
        public decimal? SketchPrice { get; set; }
        public bool AllowOrderSampleWithoutLogo { get; set; }
        public decimal? SampleWithoutLogoPrice { get; set; }
        public int? SampleWithoutLogoDeliveryDays { get; set; }
        public bool AllowOrderSampleWithLogo { get; set; }
        public decimal? SampleWithLogoPrice { get; set; }
        public int? SampleWithLogoDeliveryDays { get; set; }
        public decimal? InspectionFee { get; set; }
        public bool isInternalStockProduct { get; set; }
        public int? StockBalance { get; set; }
        public int? StockBalanceAlert { get; set; }
        public DateTime? OnStockFromDate { get; set; }
        public DateTime? NextShipmentDate { get; set; }
        public int? NextShipmentStockBalance { get; set; }
        public DateTime? ProductNewEndDate { get; set; }
        public DateTime? ProductFeaturedEndDate { get; set; }
        public DateTime? ProductHotDealEndDate { get; set; }
        public DateTime? ProductDiscountEndDate { get; set; }
        public int? ProductDiscountPercentage { get; set; }
        public DateTime? ChristmasGiftEndDate { get; set; }
        public DateTime? ExpressDeliveryEndDate { get; set; }
        public DateTime? NewsEndDate { get; set; }
        public DateTime? SpecialOffersEndDate { get; set; }
        public bool isIndexedBySearchEngines { get; set; }
        public int ProductUnitID { get; set; }
        public bool isExpressOrderEnabled { get; set; }
        public bool isTransportationFree { get; set; }
        public bool DisableTransportationCostCalculation { get; set; }
        public bool isTransportationHandlingCostFree { get; set; }
        public string TransportationOriginCountryCode { get; set; }
        public bool isVolumeItem { get; set; }
        public int CreatedByUserID { get; set; }
        public bool isDeleted { get; set; }
        public string HSCode { get; set; }
        public string CountryOfOrigin { get; set; }
        /// <summary>
        /// A non-nullable decimal that createProduct passes unchanged, so an unset MRP is sent as
        /// 0.
        /// </summary>
        public decimal MRP { get; set; }
        public string ProductsCategoryID { get; set; }
        public int CreatedByCustomerID { get; set; }
        public int ProductBulkUploadID { get; set; }
        public string ImageName { get; set; }
        /// <summary>
        /// All four lists must be non-null before createProduct, which iterates each one. An empty
        /// list sends an empty table.
        /// </summary>
        public List<Translation> Translations { get; set; }
        public List<ProductPrice> ProductPrices { get; set; }
        public List<Customer_Product> ProductCustomers { get; set; }
        public List<Product_Category> ProductCategories { get; set; }
    }

    /// <summary>
    /// Every value except the IDs is a plain string, and the property names are kept exactly as
    /// they stand.
    /// </summary>
    public class VoucherCategories
    {
        public int CategoryID { get; set; }
        public int? id { get; set; }
        public int? external_id { get; set; }
        public int? parent_external_id { get; set; }
        public string name { get; set; }
        public string url { get; set; }
        public string description { get; set; }
        public string category_image { get; set; }
        public string category_thumbnail { get; set; }
        public string source { get; set; }
        public string category { get; set; }
    }

    public class VoucherBrand
    {
        public int BrandID { get; set; }
        public int ID { get; set; }
        public string brand_name { get; set; }
        public string type { get; set; }
        public string created { get; set; }
        public string CreatedOn { get; set; }
    }

    /// <summary>
    /// Price, discount, gst and expiry are strings, so any arithmetic needs parsing first.
    /// ProductID is nullable, while MappingId defaults to 0.
    /// </summary>
    public class VoucherProducts
    {
        public int? id { get; set; }
        public string external_product_id { get; set; }
        public int? external_parent_product_id { get; set; }
        public string category { get; set; }
        public string sku { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string TYPE { get; set; }
        public string brandName { get; set; }
        public string currency_code { get; set; }
        public string currency_symbol { get; set; }
        public string currency_numericCode { get; set; }
        public string url { get; set; }
        public string minPrice { get; set; }
        public string maxPrice { get; set; }
        public string thumbnail { get; set; }
        public string mobile { get; set; }
        public string basee { get; set; }
        public string small { get; set; }
        public string expiry { get; set; }
        public string price { get; set; }
        public string discount { get; set; }
        public string gst { get; set; }
        public string parent_brandName { get; set; }
        public string tnc { get; set; }
        public int? ProductID { get; set; }
        public int MappingId { get; set; }
    }

    /// <summary>
    /// Every field is a string, including quantity, total, denomination and the dates, so no
    /// conversion or check happens in the model.
    /// </summary>
    public class CustomerVoucherDetails
    {
        public string ItemName { get; set; }
        public string STATUS { get; set; }
        public string action { get; set; }
        public string authentication_type { get; set; }
        public string brandId { get; set; }
        public string brand_name { get; set; }
        public string category { get; set; }
        public string company_id { get; set; }
        public string company_name { get; set; }
        public string created_by { get; set; }
        public string created_by_name { get; set; }
        public string denomination { get; set; }
        public string discount { get; set; }
        public string email { get; set; }
        public string issuance_date { get; set; }
        public string issuance_fee { get; set; }
        public string kart_type { get; set; }
        public string mobile_number { get; set; }
        public string payment_received { get; set; }
        public string payment_status { get; set; }
        public string product_id { get; set; }
        public string quantity { get; set; }
        public string source { get; set; }
        public string source_id { get; set; }
        public string start_date { get; set; }
        public string total { get; set; }
        public string type { get; set; }
        public string user_name { get; set; }
        public string validity { get; set; }
        public string voucher_type { get; set; }
    }

    public class GiftingRequest
    {
        public string ReceiverName { get; set; }
        public string ReceiverEmail { get; set; }
        public string Message { get; set; }
        public string mobile { get; set; }
        /// <summary>
        /// Nullable, so a request can be built without a cart ID.
        /// </summary>
        public int? ShoppingCartID { get; set; }
    }
}
