/*
 * Imports the external voucher catalogue into local products. The action first posts credentials
 * to the voucher API for a token, then sends a GET for the product list with that token as a
 * bearer header. For each listed item it copies the item's fields onto one shared VoucherProducts
 * object, reserves a manual product ID, and builds and saves a Product with fixed defaults plus
 * translations, a price tier, a customer link and a category link. It then looks up the saved
 * product's numeric ID and stores the voucher row only when that ID is non-zero. Creating the
 * product must come before that lookup, or the voucher row has no product to point at.
 */
using Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace WebService.Controllers
{
    public partial class CategoriesController : BaseController<Category>
    {
        /// <summary>
        ///  Method For Getting Voucher ProductList
        /// </summary>
        [HttpGet]
        [Route("api/{language_id}/Categories/GetProductList")]
        public async Task GetProductList()
        {
            // Fallback MRP for items whose price is null; such a product is saved with price 1.
            int defaultPrice = 1;

            // This client serves only the token request; the product list goes through the nested
            // client below.
            using (HttpClient client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, VoucherApiUrl + "get_token");
                // The form body holds a single field whose name is the value of TokenUserName and
                // whose value is TokenPassword.
                request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
                 {
                     { TokenUserName, TokenPassword }
                 });
                request.Headers.Add("Accept", "application/json");
                HttpResponseMessage response = await client.SendAsync(request);
                // A non-success status throws HttpRequestException here, before any product is
                // read or written.
                response.EnsureSuccessStatusCode();
                string tokenResponseJson = await response.Content.ReadAsStringAsync();
                // Parse JSON response
                dynamic tokenResponse = JsonConvert.DeserializeObject(tokenResponseJson);

                // The token is read from the dynamic JSON object; if the response has no token
                // property, rawToken is null and the Replace call below throws.
                string rawToken = tokenResponse.token;
                char openBrace = '{';
                char closeBrace = '}';
                // Every brace character is stripped, wherever it appears, so a token returned as
                // "{abc}" is sent as "abc".
                var tokenWithoutOpenBrace = rawToken.Replace(openBrace.ToString(), "");
                var token = tokenWithoutOpenBrace.Replace(closeBrace.ToString(), "");

                var productListUrl = VoucherApiUrl + "get_product_list";
                // The second request runs inside the first using block, so both clients stay alive
                // until the import loop ends.
                using (HttpClient client1 = new HttpClient())
                {
                    var request2 = new HttpRequestMessage(HttpMethod.Get, productListUrl);
                    // The cleaned token goes out as a standard bearer Authorization header.
                    request2.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                    response = await client1.SendAsync(request2);
                    // A failed list request throws here, so a rejected token stops the whole
                    // import before the loop.
                    response.EnsureSuccessStatusCode();
                    // Parse JSON response
                    string jsonData = await response.Content.ReadAsStringAsync();
                    // The payload is parsed dynamically, so a missing or renamed field only fails
                    // at run time, when it is used below.
                    dynamic result = JsonConvert.DeserializeObject(jsonData);
                    // Accessing the data
                    dynamic data = result.data;

                    // Exceptions thrown in the loop but outside the inner try, such as a failed
                    // lookup or voucher insert, end the import for all remaining items and leave
                    // the method.
                    try
                    {
                        // One instance serves every item. Each field, ProductID included, is
                        // written again on every pass, so nothing from the previous item survives
                        // into the next insert.
                        Models.VoucherProducts respObj = new Models.VoucherProducts();
                        // If data is null, enumerating it throws, and that exception propagates
                        // through the catch below.
                        foreach (var item in data)
                        {
                            // Only id, external_product_id and external_parent_product_id get
                            // defaults (0, an empty string and 0). The other fields are copied as
                            // they are and may be null.
                            if (item.id != null)
                            {
                                respObj.id = item.id;
                            }
                            else
                            {
                                respObj.id = 0;
                            }
                            if (item.external_product_id != null)
                            {
                                respObj.external_product_id = item.external_product_id;
                            }
                            else
                            {
                                respObj.external_product_id = "";
                            }
                            if (item.external_parent_product_id != null)
                            {
                                respObj.external_parent_product_id = item.external_parent_product_id;
                            }
                            else
                            {
                                respObj.external_parent_product_id = 0;
                            }
                            // These assignments convert the dynamic JSON values to the property
                            // types at run time, so a value that cannot convert throws and stops
                            // the loop.
                            respObj.category = item.category;
                            respObj.sku = item.sku;
                            respObj.name = item.name;
                            respObj.description = item.description;
                            respObj.TYPE = item.TYPE;
                            respObj.brandName = item.brandName;
                            respObj.currency_code = item.currency_code;
                            respObj.currency_numericCode = item.currency_numericCode;
                            respObj.url = item.url;
                            respObj.minPrice = item.minPrice;
                            respObj.maxPrice = item.maxPrice;
                            respObj.thumbnail = item.thumbnail;
                            respObj.mobile = item.mobile;
                            respObj.basee = item.basee;
                            respObj.small = item.small;
                            respObj.expiry = item.expiry;
                            respObj.price = item.price;
                            respObj.discount = item.discount;
                            respObj.gst = item.gst;
                            respObj.parent_brandName = item.parent_brandName;
                            respObj.tnc = item.tnc;

                            #region Product Insert Manuall
                            // A fresh DataLayer.Products instance supplies the manual ID, which is
                            // reused below as the product's ProductIdManual, HSCode, image folder
                            // name and AdditionalData translation.
                            var ProductIDManual = new DataLayer.Products().GetProductIDManual();
                            if (ProductIDManual != "")
                            {
                                // Whatever the inner try does, this object is set to null once it
                                // finishes.
                                Models.CreationError ObjCreationError = new Models.CreationError();

                                try
                                {
                                    Product productDetails = new Product();
                                    // Every imported voucher product gets the same supplier,
                                    // ordering, logistics and date defaults; none of these come
                                    // from the API item.
                                    productDetails.SupplierID = 2;
                                    productDetails.ProductIdManual = ProductIDManual;
                                    productDetails.isImported = false;
                                    productDetails.UndersupplierProductID = "Voucher123";
                                    productDetails.VisibleOnLinkNetwork = true;
                                    productDetails.MinimumOrder = 1;
                                    productDetails.MinimumProductionOrder = 1;
                                    productDetails.DeliveryWeeksFrom = 1;
                                    productDetails.DeliveryWeeksTo = 1;
                                    productDetails.LinkToVideo = "https://youtu.be/tuc7suM3yBI";
                                    productDetails.PiecesPerUnit = 100;
                                    productDetails.FixedUnits = true;
                                    productDetails.UnitWeight = 1;
                                    productDetails.UnitHeight = 50;
                                    productDetails.UnitWidth = 5;
                                    productDetails.UnitDepth = 20;
                                    productDetails.UnitsPerCarton = 2;
                                    productDetails.CartonWeight = 0.5;
                                    productDetails.CartonHeight = 100;
                                    productDetails.CartonWidth = 50;
                                    productDetails.CartonDepth = 50;
                                    productDetails.UnitsOnPallet = 2;
                                    // Lookups go through GetIdforValues, with a type code as the
                                    // second argument; the same call feeds both currency fields.
                                    productDetails.CurrencyID = GetIdforValues("INR", "C", 1160);
                                    productDetails.PrintPricesCurrencyID = GetIdforValues("INR", "C", 1160);
                                    productDetails.VisibleDate = Convert.ToDateTime("2023-11-11");
                                    productDetails.DiscontinuedDate = Convert.ToDateTime("2023-11-11");
                                    productDetails.UpdateReminderDate = Convert.ToDateTime("2023-11-11");
                                    productDetails.AllowOrderSketch = false;
                                    productDetails.SketchPrice = null;
                                    productDetails.AllowOrderSampleWithoutLogo = false;
                                    productDetails.SampleWithoutLogoPrice = null;
                                    productDetails.SampleWithoutLogoDeliveryDays = null;
                                    productDetails.AllowOrderSampleWithLogo = false;
                                    productDetails.SampleWithLogoPrice = null;
                                    productDetails.SampleWithLogoDeliveryDays = null;
                                    productDetails.InspectionFee = null;
                                    productDetails.isInternalStockProduct = false;
                                    productDetails.StockBalance = null;
                                    productDetails.StockBalanceAlert = null;
                                    productDetails.OnStockFromDate = null;
                                    productDetails.NextShipmentDate = null;
                                    productDetails.NextShipmentStockBalance = null;
                                    productDetails.ProductNewEndDate = Convert.ToDateTime("2023-11-11");
                                    productDetails.ProductFeaturedEndDate = Convert.ToDateTime("2023-11-11");
                                    productDetails.ProductHotDealEndDate = null;
                                    productDetails.ProductDiscountEndDate = Convert.ToDateTime("2023-11-11");
                                    productDetails.ProductDiscountPercentage = 10;
                                    productDetails.ChristmasGiftEndDate = null;
                                    productDetails.ExpressDeliveryEndDate = null;
                                    productDetails.NewsEndDate = null;
                                    productDetails.SpecialOffersEndDate = null;
                                    productDetails.isIndexedBySearchEngines = true;
                                    productDetails.ProductUnitID = GetIdforValues("Pieces", "U", 1160);
                                    productDetails.isExpressOrderEnabled = true;
                                    productDetails.isTransportationFree = true;
                                    productDetails.DisableTransportationCostCalculation = true;
                                    productDetails.isTransportationHandlingCostFree = true;
                                    // The country code comes from GetCodeforValues rather than
                                    // from the item.
                                    productDetails.TransportationOriginCountryCode = GetCodeforValues("INR", "T");
                                    productDetails.isVolumeItem = true;
                                    productDetails.CreatedByUserID = GetIdforValues("1160", "UI", 1160);
                                    productDetails.isDeleted = false;
                                    productDetails.HSCode = ProductIDManual;
                                    productDetails.CountryOfOrigin = "India";
                                    // Convert.ToDecimal turns a numeric value such as "499" into
                                    // 499m. A value it cannot parse throws, and the catch below
                                    // swallows it, so that item gets no product.
                                    if (item.price != null)
                                    {
                                        productDetails.MRP = Convert.ToDecimal(item.price);
                                    }
                                    else
                                    {
                                        productDetails.MRP = defaultPrice;
                                    }
                                    // Every product in this import is assigned the same category,
                                    // customer and bulk-upload values.
                                    productDetails.ProductsCategoryID = "1";
                                    productDetails.CreatedByCustomerID = 0;
                                    productDetails.ProductBulkUploadID = 1;
                                    // These lists are attached to the product below; the
                                    // print-price list stays empty and is shared through the
                                    // single price tier.
                                    List<Translation> translations = new List<Translation>();
                                    List<ProductPrice> productPrices = new List<ProductPrice>();
                                    List<ProductPrintPrice> productPrintPrices = new List<ProductPrintPrice>();
                                    List<Customer_Product> productCustomers = new List<Customer_Product>();
                                    List<Product_Category> productCategories = new List<Product_Category>();

                                    // Nine English translations are added, all with LanguageID 1
                                    // and TranslationID 1. The item name fills both ProductName
                                    // and ProductH1Name.
                                    translations.Add(new Translation()
                                    {
                                        TranslationID = 1,
                                        LanguageID = 1,
                                        LanguageCode = "en",
                                        ObjectType = "Products",
                                        PropertyName = "ProductName",
                                        Action = ActionOptions.update,
                                        PropertyValue = item.name,
                                    });
                                    translations.Add(new Translation()
                                    {
                                        TranslationID = 1,
                                        LanguageID = 1,
                                        LanguageCode = "en",
                                        ObjectType = "Products",
                                        PropertyName = "ProductH1Name",
                                        Action = ActionOptions.update,
                                        PropertyValue = item.name,
                                    });
                                    // The item description is used twice, here and as
                                    // ProductMetaDescription.
                                    translations.Add(new Translation()
                                    {
                                        TranslationID = 1,
                                        LanguageID = 1,
                                        LanguageCode = "en",
                                        ObjectType = "Products",
                                        PropertyName = "ProductDescription",
                                        Action = ActionOptions.update,
                                        PropertyValue = item.description,
                                    });
                                    // Origin country matches the CountryOfOrigin set on the
                                    // product.
                                    translations.Add(new Translation()
                                    {
                                        TranslationID = 1,
                                        LanguageID = 1,
                                        LanguageCode = "en",
                                        ObjectType = "Products",
                                        PropertyName = "OriginCountry",
                                        Action = ActionOptions.update,
                                        PropertyValue = "India",
                                    });
                                    translations.Add(new Translation()
                                    {
                                        TranslationID = 1,
                                        LanguageID = 1,
                                        LanguageCode = "en",
                                        ObjectType = "Products",
                                        PropertyName = "ProductMetaDescription",
                                        Action = ActionOptions.update,
                                        PropertyValue = item.description,
                                    });
                                    // Material and ProductCardLabel get a fixed text rather than
                                    // item data.
                                    translations.Add(new Translation()
                                    {
                                        TranslationID = 1,
                                        LanguageID = 1,
                                        LanguageCode = "en",
                                        ObjectType = "Products",
                                        PropertyName = "Material",
                                        Action = ActionOptions.update,
                                        PropertyValue = "Clothing",
                                    });
                                    translations.Add(new Translation()
                                    {
                                        TranslationID = 1,
                                        LanguageID = 1,
                                        LanguageCode = "en",
                                        ObjectType = "Products",
                                        PropertyName = "ProductCardLabel",
                                        Action = ActionOptions.update,
                                        PropertyValue = "Clothing",
                                    });
                                    // Alternative image text comes from the item's parent brand
                                    // name and may be null.
                                    translations.Add(new Translation()
                                    {
                                        TranslationID = 1,
                                        LanguageID = 1,
                                        LanguageCode = "en",
                                        ObjectType = "Products",
                                        PropertyName = "ImageAlternativeText",
                                        Action = ActionOptions.update,
                                        PropertyValue = item.parent_brandName,
                                    });
                                    // Storing the manual ID as AdditionalData keeps a searchable
                                    // copy of it in the translations.
                                    translations.Add(new Translation()
                                    {
                                        TranslationID = 1,
                                        LanguageID = 1,
                                        LanguageCode = "en",
                                        ObjectType = "Products",
                                        PropertyName = "AdditionalData",
                                        Action = ActionOptions.update,
                                        PropertyValue = ProductIDManual,
                                    });
                                    // The translations must be attached before createProduct runs,
                                    // since that call receives the whole productDetails graph.
                                    productDetails.Translations = translations;



                                    // A single tier from 0 to int.MaxValue prices every order
                                    // quantity at the MRP. For example, an item priced at 499
                                    // costs 499 per piece at any quantity.
                                    productPrices.Add(new ProductPrice()
                                    {
                                        MinimumQuantity = 0,
                                        MaximumQuantity = int.MaxValue,
                                        Price = productDetails.MRP,
                                        isFixedPrice = false,
                                        ProductPrintPrices = productPrintPrices,
                                        Action = ActionOptions.update,
                                    });
                                    // Price tiers are attached only after productDetails.MRP is
                                    // set above, because the tier copies that value.
                                    productDetails.ProductPrices = productPrices;

                                    // One customer link is added, with a fixed customer ID.
                                    productCustomers.Add(new Customer_Product()
                                    {

                                        CustomerID = 1160,
                                        Action = ActionOptions.update,

                                    });
                                    // This single-entry list replaces any customer links on
                                    // productDetails.
                                    productDetails.ProductCustomers = productCustomers;

                                    // The category ID is looked up by name through GetIdforValues;
                                    // if that lookup throws, the inner catch skips this product.
                                    productCategories.Add(new Product_Category()
                                    {
                                        CustomerID = 1160,
                                        CategoryID = GetIdforValues("Celebrations", "CI", 1160),
                                        Action = ActionOptions.update,
                                    });
                                    // Each product carries exactly one category link.
                                    productDetails.ProductCategories = productCategories;
                                    // Every product gets the same image file name; no image is
                                    // downloaded from the item.
                                    productDetails.ImageName = "camping.png";
                                    #region
                                    // The root comes from the FilesPhysicalPath40 app setting.
                                    // With SupplierID 2 and manual ID "P100", the product folder
                                    // is root + "ProductImages\2\P100\".
                                    string destinationImagePath = ConfigurationManager.AppSettings["FilesPhysicalPath40"] + "ProductImages\\";
                                    string ProductImagesFolder = destinationImagePath + productDetails.SupplierID + "\\" + productDetails.ProductIdManual + "\\";

                                    // Directory.CreateDirectory also creates missing parent
                                    // folders and does nothing for an existing folder. This check
                                    // only skips a call that would have no effect.
                                    if (!Directory.Exists(destinationImagePath))
                                    {
                                        Directory.CreateDirectory(destinationImagePath);
                                    }
                                    // The folder is created before the product is saved, so a
                                    // failed save can leave an empty folder behind.
                                    Directory.CreateDirectory(ProductImagesFolder);
                                    #endregion
                                    // The product is persisted with all its child lists in one
                                    // call. Its numeric ID is not returned here, so it is looked
                                    // up again after this block.
                                    new DataLayer.Products().createProduct(productDetails);
                                }
                                catch (Exception ex)
                                {
                                    // Any failure while building or saving the product is caught
                                    // here. The item is not stopped: the ID lookup and voucher
                                    // insert below still run.
                                    ObjCreationError.Error = "Unable to find the value.Please try again";
                                }
                                ObjCreationError = null;
                            }
                            #endregion
                            // This lookup runs even when no product was created above. It uses the
                            // manual ID to find the numeric product ID.
                            var ProductID = new DataLayer.Products().GetProductID(ProductIDManual);
                            respObj.ProductID = ProductID;

                            // An ID of 0 means no product was found for the manual ID, so the
                            // voucher row is skipped. This covers a failed save as well as an
                            // empty manual ID.
                            if (ProductID != 0)
                            {
                                // The voucher row carries the API fields copied above plus the
                                // local ProductID, so each stored voucher points at its product.
                                new DataLayer.Categories().InsertVoucherProduct(respObj);
                            }
                

                        }

                    }
                    catch (Exception Ex) { throw Ex; }
                }
            }
        }

    }
}
