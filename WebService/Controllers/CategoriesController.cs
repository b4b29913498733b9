/*
 * Holds the category actions of a Web API controller whose work is done by a fresh
 * DataLayer.Categories instance created in each action. Read actions take the language from the
 * language_id route value and their filters from the query string: a flag is true only when its
 * text is "true" in any case, and an ID that is missing or not a valid int becomes null. The
 * paging actions get page size and index from ApplyPaging("Category"), read the total from the
 * first returned row, then clear that field on every row before returning the page. Create and
 * update run isCategoryValid first; a failing model is logged at Warn level and answered with 400
 * before the data layer is called. The webshop actions require customerID and answer 400 when it
 * is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using WebService.Utils;
using Models;
using DataLayer;
using System.Web;
using System.Data;

namespace WebService.Controllers
{
    public partial class CategoriesController : BaseController<Category>
    {
        /// <summary>
        /// Return the categories
        /// </summary>
        /// <param name="translations">In the request query (Ex: api/categories?translations=true)</param>
        /// <param name="deleted">In the request query (Ex: api/categories?deleted=true)</param>
        /// <param name="customerCreatedCategories">In the request query (Ex: api/categories/?customerCreatedCategories=true) returns categories or subcategories created by customers</param> 
        /// <param name="productsWithoutWebshop">In the request query (Ex: api/categories/?productsWithoutWebshop=true) returns categories where products doesnt exist on webshop</param>
        /// <param name="existsOnWebshopCustomerID">In the request query (Ex:/api/{language_id}/categories?existsOnWebshopCustomerID=780?productsWithoutWebshop=true) returns categories where products exist in webshop  </param>
        /// <returns></returns>
        public List<Category> GetCategories()
        {

            // The "as" cast yields null rather than throwing when the route has no language_id,
            // and that null is passed on to the data layer unchanged.
            string languageId = ControllerContext.RouteData.Values["language_id"] as string;
            // Each flag is false when the key is absent. Only a case-insensitive "true" gives
            // true, so "True" or "TRUE" count, while "1", "yes" or an empty value all give false.
            bool translations = HttpContext.Current.Request.QueryString["translations"] != null ? HttpContext.Current.Request.QueryString["translations"].ToString().ToLower() == "true" : false;
            bool deleted = HttpContext.Current.Request.QueryString["deleted"] != null ? HttpContext.Current.Request.QueryString["deleted"].ToString().ToLower() == "true" : false;
            bool customerCreatedCategories = HttpContext.Current.Request.QueryString["customerCreatedCategories"] != null ? HttpContext.Current.Request.QueryString["customerCreatedCategories"].ToString().ToLower() == "true" : false;
            bool productsWithoutWebshop = HttpContext.Current.Request.QueryString["productsWithoutWebshop"] != null ? HttpContext.Current.Request.QueryString["productsWithoutWebshop"].ToString().ToLower() == "true" : false;
            bool filterBatchProducts = HttpContext.Current.Request.QueryString["filterBatchProducts"] != null ? HttpContext.Current.Request.QueryString["filterBatchProducts"].ToString().ToLower() == "true" : false;
            bool noEmptyCategories = HttpContext.Current.Request.QueryString["noEmptyCategories"] != null ? HttpContext.Current.Request.QueryString["noEmptyCategories"].ToString().ToLower() == "true" : false;
            // The out variable is needed by TryParse. customerId is set only when parsing
            // succeeds: "12" gives 12, while "abc" or "99999999999" (beyond int range) leave it
            // null, so a bad value acts like an absent one.
            int? customerId = null;
            int outValueCustomerId = 0;
            if (HttpContext.Current.Request.QueryString["customerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["customerID"].ToString(), out outValueCustomerId))
            {
                customerId = outValueCustomerId;
            }
            // Parsed the same way as customerID, so an unparsable childCustomerID is dropped
            // silently rather than rejected.
            int? childCustomerID = null;
            int outValuechildCustomerId = 0;
            if (HttpContext.Current.Request.QueryString["childCustomerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["childCustomerID"].ToString(), out outValuechildCustomerId))
            {
                childCustomerID = outValuechildCustomerId;
            }
            // Becomes null unless the query holds a valid int. The data layer receives it next to
            // the productsWithoutWebshop flags; how the two interact is decided there.
            int? existsOnWebshopCustomerID = null;
            int outValueexistsOnWebshopCustomerID = 0;
            if (HttpContext.Current.Request.QueryString["existsOnWebshopCustomerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["existsOnWebshopCustomerID"].ToString(), out outValueexistsOnWebshopCustomerID))
            {
                existsOnWebshopCustomerID = outValueexistsOnWebshopCustomerID;
            }
            int? supplierID = null;
            int outValueSupplierID = 0;
            if (HttpContext.Current.Request.QueryString["supplierID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["supplierID"].ToString(), out outValueSupplierID))
            {
                supplierID = outValueSupplierID;
            }
            int? productsWithoutWebshopCustomerID = null;
            int outValueProductsWithoutWebshopCustomerID = 0;
            if (HttpContext.Current.Request.QueryString["productsWithoutWebshopCustomerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["productsWithoutWebshopCustomerID"].ToString(), out outValueProductsWithoutWebshopCustomerID))
            {
                productsWithoutWebshopCustomerID = outValueProductsWithoutWebshopCustomerID;
            }
            // All twelve arguments are positional and several share a type (bool, int?). Swapping
            // two of them still compiles but sends a value to the wrong filter, so the order must
            // match getCategories exactly.
            var categories = new DataLayer.Categories().getCategories(languageId, translations, deleted, customerId, customerCreatedCategories, existsOnWebshopCustomerID, childCustomerID, supplierID, productsWithoutWebshop, productsWithoutWebshopCustomerID, filterBatchProducts, noEmptyCategories);
            // Count is read without a null check, so the data layer must return a list. On no rows
            // the caller gets a new empty list instead of the returned instance.
            if (categories.Count == 0)
            {
                return new List<Category>();
            }
            else
            {
                return categories;
            }
        }

        /// <summary>
        /// The route is attribute-based, and name has no route segment. Being a simple type, it is
        /// bound from the query string, e.g. AutoCompleteCategories?name=clean.
        /// </summary>
        [Route("api/{language_id}/AutoCompleteCategories")]
        [HttpGet]
        public List<Category> GetCategoriesByName(string name)
        {

            // Reads the same filters, with the same parsing rules, as GetCategories. Any change to
            // one set of parsing should be made in both.
            string languageId = ControllerContext.RouteData.Values["language_id"] as string;
            bool translations = HttpContext.Current.Request.QueryString["translations"] != null ? HttpContext.Current.Request.QueryString["translations"].ToString().ToLower() == "true" : false;
            bool deleted = HttpContext.Current.Request.QueryString["deleted"] != null ? HttpContext.Current.Request.QueryString["deleted"].ToString().ToLower() == "true" : false;
            bool customerCreatedCategories = HttpContext.Current.Request.QueryString["customerCreatedCategories"] != null ? HttpContext.Current.Request.QueryString["customerCreatedCategories"].ToString().ToLower() == "true" : false;
            bool productsWithoutWebshop = HttpContext.Current.Request.QueryString["productsWithoutWebshop"] != null ? HttpContext.Current.Request.QueryString["productsWithoutWebshop"].ToString().ToLower() == "true" : false;
            bool filterBatchProducts = HttpContext.Current.Request.QueryString["filterBatchProducts"] != null ? HttpContext.Current.Request.QueryString["filterBatchProducts"].ToString().ToLower() == "true" : false;
            bool noEmptyCategories = HttpContext.Current.Request.QueryString["noEmptyCategories"] != null ? HttpContext.Current.Request.QueryString["noEmptyCategories"].ToString().ToLower() == "true" : false;
            int? customerId = null;
            int outValueCustomerId = 0;
            if (HttpContext.Current.Request.QueryString["customerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["customerID"].ToString(), out outValueCustomerId))
            {
                customerId = outValueCustomerId;
            }
            int? childCustomerID = null;
            int outValuechildCustomerId = 0;
            if (HttpContext.Current.Request.QueryString["childCustomerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["childCustomerID"].ToString(), out outValuechildCustomerId))
            {
                childCustomerID = outValuechildCustomerId;
            }
            int? existsOnWebshopCustomerID = null;
            int outValueexistsOnWebshopCustomerID = 0;
            if (HttpContext.Current.Request.QueryString["existsOnWebshopCustomerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["existsOnWebshopCustomerID"].ToString(), out outValueexistsOnWebshopCustomerID))
            {
                existsOnWebshopCustomerID = outValueexistsOnWebshopCustomerID;
            }
            int? supplierID = null;
            int outValueSupplierID = 0;
            if (HttpContext.Current.Request.QueryString["supplierID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["supplierID"].ToString(), out outValueSupplierID))
            {
                supplierID = outValueSupplierID;
            }
            int? productsWithoutWebshopCustomerID = null;
            int outValueProductsWithoutWebshopCustomerID = 0;
            if (HttpContext.Current.Request.QueryString["productsWithoutWebshopCustomerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["productsWithoutWebshopCustomerID"].ToString(), out outValueProductsWithoutWebshopCustomerID))
            {
                productsWithoutWebshopCustomerID = outValueProductsWithoutWebshopCustomerID;
            }
            // Same twelve positional arguments as getCategories, in the same order, with the
            // search name appended last.
            var categories = new DataLayer.Categories().getCategoriesByName(languageId, translations, deleted, customerId, customerCreatedCategories, existsOnWebshopCustomerID, childCustomerID, supplierID, productsWithoutWebshop, productsWithoutWebshopCustomerID, filterBatchProducts, noEmptyCategories, name);
            if (categories.Count == 0)
            {
                return new List<Category>();
            }
            else
            {
                return categories;
            }
        }

        /// <summary>
        /// Unlike the other paging action, this one returns no BasePagingClass. The data layer
        /// result is written directly as the response body.
        /// </summary>
        [HttpGet, Route("api/{language_id}/CategoriesWithPaginationJSON")]
        public HttpResponseMessage GetCategoriesWithPaginationJSON()
        {
            string languageId = ControllerContext.RouteData.Values["language_id"] as string;
            bool translations = HttpContext.Current.Request.QueryString["translations"] != null ? HttpContext.Current.Request.QueryString["translations"].ToString().ToLower() == "true" : false;
            // deleted is read through QueryStringHelper here instead of the inline "true" check
            // used in GetCategories, so its parsing follows that helper.
            bool deleted = QueryStringHelper.GetIncludeDeleted(HttpContext.Current);
            int? customerId = null;
            int outValueCustomerId = 0;
            if (HttpContext.Current.Request.QueryString["customerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["customerID"].ToString(), out outValueCustomerId))
            {
                customerId = outValueCustomerId;
            }
            // id is optional and stays null when the helper finds no usable value. It is forwarded
            // so the data layer can narrow the page.
            int? id = QueryStringHelper.GetInt(HttpContext.Current, "id");
            // Only PageSize and PageIndex of the returned object are used here. Its item
            // collection and total are never filled in this action.
            BasePagingClass<Category> basePagingClass = ApplyPaging("Category");
            var categories = new DataLayer.Categories().getCategoriesWithPaginationJSON(languageId, translations, deleted, id, customerId, basePagingClass.PageSize, basePagingClass.PageIndex);
            // The status is always 200, even when the data layer returns no rows.
            var returnResult = this.Request.CreateResponse(HttpStatusCode.OK);
            // The data layer's ToString() output is sent verbatim as a UTF-8 body labelled
            // application/json, so it is not passed through the Web API serializer.
            returnResult.Content = new StringContent(categories.ToString(), Encoding.UTF8, "application/json");
            return returnResult;
        }

        [Route("api/{language_id}/CategoriesWithPagination")]
        [HttpGet]
        public BasePagingClass<Category> GetCategoriesWithPagination()
        {
            string languageId = ControllerContext.RouteData.Values["language_id"] as string;
            bool translations = HttpContext.Current.Request.QueryString["translations"] != null ? HttpContext.Current.Request.QueryString["translations"].ToString().ToLower() == "true" : false;
            // Reads deleted through the helper, as the JSON variant does, so both paging endpoints
            // treat that flag the same way.
            bool deleted = QueryStringHelper.GetIncludeDeleted(HttpContext.Current);
            int? customerId = null;
            int outValueCustomerId = 0;
            if(HttpContext.Current.Request.QueryString["customerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["customerID"].ToString(), out outValueCustomerId))
            {
                customerId = outValueCustomerId;
            }
            int? id = QueryStringHelper.GetInt(HttpContext.Current, "id");
            // The free-text filter from the "search" key. It is passed last to
            // getCategoriesWithPagination.
            string searchText = QueryStringHelper.GetString(HttpContext.Current, "search");
            // The page size and index come from ApplyPaging. This same object is filled with the
            // total and the rows and then returned as the response.
            var  basePagingClass = ApplyPaging("Category");
            var categories = new DataLayer.Categories().getCategoriesWithPagination(languageId, translations, deleted, id, customerId, basePagingClass.PageSize, basePagingClass.PageIndex, searchText);
            if (categories.Count == 0)
            {
                basePagingClass.TotalItemsCount = 0;
            }
            else
            {
                // The total is taken from the first row only, and a null there gives 0. For
                // example, if rows come back with TotalItemsCount 57 on row 0, the page reports 57
                // whatever the page size is.
                basePagingClass.TotalItemsCount = categories[0].TotalItemsCount.HasValue ? categories[0].TotalItemsCount.Value : 0;
                // Select is used only for its side effect of nulling TotalItemsCount on each row,
                // so the total appears once on the page and not on every item. ToList forces the
                // lazy Select to run; without it, no row would be changed.
                categories.Select(s => { s.TotalItemsCount = null; return s; }).ToList();
            }
            // On the empty branch this assigns the empty list itself, so ItemsCollection is never
            // null as long as the data layer returns a list.
            basePagingClass.ItemsCollection = categories;
            return basePagingClass;
        }

        /// <summary>
        /// Return the Webshop categories
        /// </summary>
        /// <param name="customerID">In the request query (Ex: api/{language_id}/webshopcategories?customerID=3)</param>
        /// <param name="userID">In the request query (Ex: api/{language_id}/webshopcategories?userID=3)</param>
        /// <returns></returns>
        [HttpGet, Route("api/{language_id}/webshopcategories")]
        public List<Category> GetWebshopCategories()
        {

            // Needs no query flags beyond the IDs and IsChildShop; translations and deleted are
            // not read by this action.
            string languageId = ControllerContext.RouteData.Values["language_id"] as string;
            int? customerId = null;
            int outValueCustomerId = 0;
            if (HttpContext.Current.Request.QueryString["customerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["customerID"].ToString(), out outValueCustomerId))
            {
                customerId = outValueCustomerId;
            }
            // A customerID that is missing or not an int both end up here. Either way the request
            // fails with 400 and the data layer is never called.
            if (!customerId.HasValue)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "customerID parameter is required."));
            }

            // userID is optional; when it is absent or unparsable, null is passed on.
            int? userID = null;
            int outValueUserID = 0;
            if (HttpContext.Current.Request.QueryString["userID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["userID"].ToString(), out outValueUserID))
            {
                userID = outValueUserID;
            }
            int? campaignId = null;
            int outValueCampaignId = 0;
            // The key checked is "CampaignId", with this exact spelling. An unparsable value
            // becomes null, like the other IDs.
            if (HttpContext.Current.Request.QueryString["CampaignId"] != null && int.TryParse(HttpContext.Current.Request.QueryString["CampaignId"].ToString(), out outValueCampaignId))
            {
                campaignId = outValueCampaignId;
            }
            // Like the flags in the other actions, only "true" (any case) reads as true.
            bool IsChildShop = HttpContext.Current.Request.QueryString["IsChildShop"] != null ? HttpContext.Current.Request.QueryString["IsChildShop"].ToString().ToLower() == "true" : false;
            

            // The fourth argument is the product-tag list. The GET action passes null for it,
            // while the POST action passes the tag IDs from the body.
            var categories = new DataLayer.Categories().getWebshopCategories(languageId, customerId.Value, userID, null, IsChildShop ,campaignId);
            if (categories.Count == 0)
            {
                return new List<Category>();
            }
            else
            {
                return categories;
            }
        }


        /// <summary>
        /// Shares its route with the GET action above and differs only by verb. The body must be a
        /// JSON array of ints, which become the product-tag filter.
        /// </summary>
        [HttpPost, Route("api/{language_id}/webshopcategories")]
        public List<Category> GetWebshopCategoriesWithTags(List<int> productTagIDs)
        {

            string languageId = ControllerContext.RouteData.Values["language_id"] as string;
            int? customerId = null;
            int outValueCustomerId = 0;
            if (HttpContext.Current.Request.QueryString["customerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["customerID"].ToString(), out outValueCustomerId))
            {
                customerId = outValueCustomerId;
            }
            // Same required-customer rule as the GET action, and the same 400 on a missing or
            // invalid value.
            if (!customerId.HasValue)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "customerID parameter is required."));
            }

            int? userID = null;
            int outValueUserID = 0;
            if (HttpContext.Current.Request.QueryString["userID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["userID"].ToString(), out outValueUserID))
            {
                userID = outValueUserID;
            }

            // This overload call passes neither IsChildShop nor a campaign, so those filters are
            // left to getWebshopCategories' own handling.
            var categories = new DataLayer.Categories().getWebshopCategories(languageId, customerId.Value, userID, productTagIDs);
            if (categories.Count == 0)
            {
                return new List<Category>();
            }
            else
            {
                return categories;
            }
        }

        /// <summary>
        /// returns one category by id
        /// </summary>
        /// <param name="translations">In the request query (Ex: api/categories/1?translations=true)</param>
        /// <param name="deleted">In the request query (Ex: api/categories/1?deleted=true)</param>
        /// <param name="id">Returns a new default category if Id is 0</param>
        [HttpGet, Route("api/{language_id}/categories/{id}")]
        public Category GetCategory(int id)
        {
            // All query flags and IDs are parsed before the id check. On the id 0 path they go
            // unused.
            string languageId = ControllerContext.RouteData.Values["language_id"] as string;
            bool translations = HttpContext.Current.Request.QueryString["translations"] != null ? HttpContext.Current.Request.QueryString["translations"].ToString().ToLower() == "true" : false;
            bool deleted = HttpContext.Current.Request.QueryString["deleted"] != null ? HttpContext.Current.Request.QueryString["deleted"].ToString().ToLower() == "true" : false;
            bool productsWithoutWebshop = HttpContext.Current.Request.QueryString["productsWithoutWebshop"] != null ? HttpContext.Current.Request.QueryString["productsWithoutWebshop"].ToString().ToLower() == "true" : false;
            bool filterBatchProducts = HttpContext.Current.Request.QueryString["filterBatchProducts"] != null ? HttpContext.Current.Request.QueryString["filterBatchProducts"].ToString().ToLower() == "true" : false;
            int? customerId = null;
            int outValueCustomerId = 0;
            if (HttpContext.Current.Request.QueryString["customerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["customerID"].ToString(), out outValueCustomerId))
            {
                customerId = outValueCustomerId;
            }
            int? supplierID = null;
            int outValueSupplierID = 0;
            if (HttpContext.Current.Request.QueryString["supplierID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["supplierID"].ToString(), out outValueSupplierID))
            {
                supplierID = outValueSupplierID;
            }
            int? productsWithoutWebshopCustomerID = null;
            int outValueProductsWithoutWebshopCustomerID = 0;
            if (HttpContext.Current.Request.QueryString["productsWithoutWebshopCustomerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["productsWithoutWebshopCustomerID"].ToString(), out outValueProductsWithoutWebshopCustomerID))
            {
                productsWithoutWebshopCustomerID = outValueProductsWithoutWebshopCustomerID;
            }
            Category category = null;
            // id 0 builds an unsaved template, a Category marked for creation and filled with
            // default translations, without reading any stored category. A negative or nonexistent
            // id goes to the lookup instead.
            if (id == 0)
            {
                category = new Category();
                category.Action = ActionOptions.Create;
                // The default translations come from the "Categories" set, giving a client a
                // ready-made translation list to fill in before calling CreateCategory.
                category.Translations = new DataLayer.Translations().GetDefaultTranslations("Categories");
            }
            else
            {
                // Nine positional arguments: the order must match getCategory's signature, since
                // the bool and int? parameters can be swapped without a compile error.
                category = new DataLayer.Categories().getCategory(id, languageId, translations, deleted, customerId, supplierID, productsWithoutWebshop, productsWithoutWebshopCustomerID, filterBatchProducts);
            }
            // Only the lookup path can reach this, when getCategory returns null. A plain
            // Exception is thrown here rather than an HttpResponseException carrying a status
            // code.
            if (category == null)
            {
                throw new Exception("Category doesn't Exist.");
            }
            return category;
        }

        /// <summary>
        /// Create a category and translations of the category.
        /// </summary>
        /// <param name="category">Category model and also translations of the category.
        //     {  "translations": [  
        //    {  "PropertyName": "CategoryName",
        //       "PropertyValue": "Rengøringsmidler Test 1",
        //       "LanguageId": "da-DK"
        //   },
        //     {  "PropertyName": "CategoryName",
        //       "PropertyValue": "Putting ting away Test 2",
        //       "LanguageId": "en-US"
        //  }  ],
        //   "ParentId": null,
        //   "IsOtherCategory": false, "ShowOnLeft":true}</param>
        /// <returns></returns>
        public int? CreateCategory(Category category)
        {
            // Filled by isCategoryValid with every error found, so one 400 response can report
            // several problems together.
            System.Web.Http.ModelBinding.ModelStateDictionary modelState;
            if (!isCategoryValid(category, out modelState))
            {
                // The request method, path, full URL and the collected model errors are logged at
                // Warn level before the 400 is raised.
                CommonUtils.Log4NetWriteRequestLog(HttpContext.Current.Request.HttpMethod, HttpContext.Current.Request.Path, HttpContext.Current.Request.Url.ToString(), modelState, log4net.Core.Level.Warn);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, modelState));
            }
            // Returns whatever createCategory yields as an int?; a null result is passed to the
            // client unchanged.
            return new DataLayer.Categories().createCategory(category);
        }

        /// <summary>
        /// Update the category and translations
        /// </summary>
        /// <param name="id">category id</param>
        /// <param name="category">Category model and also translations of the category. 
        //  {  "translations": [  
        //    {  "PropertyName": "CategoryName",
        //       "PropertyValue": "Rengøringsmidler Test 3",
        //       "LanguageId": "da-DK"
        //   },
        //     {  "PropertyName": "CategoryName",
        //       "PropertyValue": "Putting ting away Test 4",
        //       "LanguageId": "en-US"
        //  }  ],
        //   "ParentId": null,
        //   "IsOtherCategory": false,
        //  "ShowOnLeft":true  }
        /// </param>
        /// <returns></returns>
        [HttpPost, Route("api/{language_id}/categories/{id}")]
        public bool UpdateCategory(int id, Category category)
        {
            // Validation follows the same rules as CreateCategory, and a failure is logged and
            // answered the same way.
            System.Web.Http.ModelBinding.ModelStateDictionary modelState;
            if (!isCategoryValid(category, out modelState))
            {
                CommonUtils.Log4NetWriteRequestLog(HttpContext.Current.Request.HttpMethod, HttpContext.Current.Request.Path, HttpContext.Current.Request.Url.ToString(), modelState, log4net.Core.Level.Warn);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, modelState));
            }
            // The id comes from the route, not from the body, and is passed next to the category.
            // The data layer decides which record is changed.
            return new DataLayer.Categories().updateCategory(category, id);
        }

        /// <summary>
        /// Delete the Category And Translations.
        /// </summary>
        /// <param name="id">category Id to Delete.</param>
        /// <returns></returns>
        [HttpDelete, Route("api/{language_id}/categories/{id}")]
        public DeleteCategoriesResponse DeleteCategory(int id)
        {
            // Starts as a failure result so that the else branch and this default agree.
            DeleteCategoriesResponse deleteCatResponse= new DeleteCategoriesResponse() {
                Status = false, ResponseMessage=string.Empty
            };
            string response_message = string.Empty;
            try
            {
                // The data layer returns a message string. A non-empty string sets Status true and
                // carries that message; null or an empty string leaves Status false with an empty
                // message.
                response_message = new DataLayer.Categories().deleteCategory(id);
                if (!string.IsNullOrEmpty(response_message))
                {
                    deleteCatResponse.Status = true;
                    deleteCatResponse.ResponseMessage = response_message;
                }
                else
                {
                    deleteCatResponse.Status = false;
                    deleteCatResponse.ResponseMessage = string.Empty;
                }
             }
            catch(Exception ex)
            {
                throw ex;
            }
            return deleteCatResponse;
        }

        /// <summary>
        /// Add Company Category.
        /// </summary>
        /// <param name="category_id"></param>
        /// <param name="customer_id">user/website from which request is coming.</param>
        /// <returns></returns>
        [HttpPost, Route("api/{language_id}/categories/{category_id}/{customer_id}")]
        public bool AddCompanyCategory(int category_id, int customer_id)
        {
            // The two-segment route maps to this overload and passes null as the parent, while the
            // three-segment route below passes a parent ID.
            return new DataLayer.Categories().addCompanyCategory(category_id, customer_id, null);
        }

        /// <summary>
        /// Add Company Category.
        /// </summary>
        /// <param name="category_id"></param>
        /// <param name="customer_id">user/website from which request is coming.</param>
        /// <param name="parentcategory_id">which category relation we need to create</param>
        /// <returns></returns>
        [HttpPost, Route("api/{language_id}/categories/{category_id}/{customer_id}/{parentcategory_id}")]
        public bool AddCompanyCategory(int category_id, int customer_id, int parentcategory_id)
        {
            // Same data-layer call as the overload above, with parentcategory_id from the third
            // route segment.
            return new DataLayer.Categories().addCompanyCategory(category_id, customer_id, parentcategory_id);
        }

        /// <summary>
        /// Remove Company Category.
        /// </summary>
        /// <param name="category_id"></param>
        /// <param name="customer_id">user/website from which request is coming.</param>
        /// <returns></returns>
        [HttpDelete, Route("api/{language_id}/categories/{category_id}/{customer_id}")]
        public bool RemoveCompanyCategory(int category_id, int customer_id)
        {
            // Shares its route template with the two-segment AddCompanyCategory. The HTTP verb
            // alone decides whether the link is added or removed.
            return new DataLayer.Categories().removeCompanyCategory(category_id, customer_id);
        }

        /// <summary>
        /// Collects errors into modelState and returns false when there is at least one. Translations must
        /// be present and non-empty before the English name is checked.
        /// </summary>
        private bool isCategoryValid(Category category, out System.Web.Http.ModelBinding.ModelStateDictionary modelState)
        {
            // Starts valid; the result is worked out only from how many errors modelState holds.
            bool result = true;
            modelState = new System.Web.Http.ModelBinding.ModelStateDictionary();
            // The null-conditional covers a null category too, so a missing body is reported as
            // missing translations rather than throwing.
            if (category?.Translations == null || category.Translations.Count == 0)
                modelState.AddModelError("category.Translations", "Category translations are required.");
            else
            {
                // Only an entry that is a CategoryName, has LanguageCode "en" and holds a blank or
                // whitespace value adds this error. Entries for other languages or properties are
                // never checked.
                if (category.Translations.Count(x => x.PropertyName == "CategoryName" && x.LanguageCode == "en" && string.IsNullOrWhiteSpace(x.PropertyValue)) > 0)
                    modelState.AddModelError("category.Translations.CategoryName", "The CategoryName field is required for English language.");
            }

            // Valid exactly when no error was added, so any new check only needs to add to modelState.
            if (modelState.Count > 0) result = false;
            return result;
        }


        /// <summary>
        /// The route language_id is not read. The lookup is always made in "en".
        /// </summary>
        [HttpGet, Route("api/{language_id}/categories/by_supplier/{supplier_id}/{supplier_category_id}")]
        public Models.Category GetCategoryBySupplier(int supplier_id, string supplier_category_id)
        {

            Models.Category category = null;
            // Maps the supplier's own category key to an internal category ID. A null ID leaves
            // category null, and null is returned.
            int? category_id = new DataLayer.Categories().getCategoryIDBySupplierCategoryID(supplier_id, supplier_category_id);
            if (category_id.HasValue)
                category = new DataLayer.Categories().getCategory(category_id.Value, "en", true, true,null,null,false);

            return category;
        }


        /// <summary>
        /// The comparison object from the body is passed to the data layer with the route language,
        /// and its result is returned as is.
        /// </summary>
        [HttpPost, Route("api/{language_id}/comparecategories")]
        public Models.CategoriesCompare CompareCategories(Models.CategoriesCompare cc)
        {
            string languageId = ControllerContext.RouteData.Values["language_id"] as string;
            return new DataLayer.Categories().compareCategories(languageId, cc);
        }


        /// <summary>
        /// Same steps as GetCategoryBySupplier, but the category is loaded in the route's language
        /// instead of "en".
        /// </summary>
        [HttpGet, Route("api/{language_id}/categories/by_supplier_translation/{supplier_id}/{supplier_category_id}")]
        public Models.Category GetCategoryBySupplierExt(int supplier_id, string supplier_category_id)
        {
            Models.Category category = null;
            string languageId = ControllerContext.RouteData.Values["language_id"] as string;
            int? category_id = new DataLayer.Categories().getCategoryIDBySupplierCategoryID(supplier_id, supplier_category_id);
            if (category_id.HasValue)
                category = new DataLayer.Categories().getCategory(category_id.Value, languageId, true, true, null, null, false);

            return category;
        }

        /// <summary>
        /// Takes the full filter set of GetCategories and adds paging, filling the total and
        /// clearing per-row totals the same way as GetCategoriesWithPagination.
        /// </summary>
        [Route("api/{language_id}/FetchCategoriesWithPagination")]
        [HttpGet]
        public BasePagingClass<Category> FetchCategoriesWithPagination() 
        {
            // Parses flags and IDs with the same inline rules as GetCategories, including reading
            // deleted directly rather than through QueryStringHelper.
            string languageId = ControllerContext.RouteData.Values["language_id"] as string;
            bool translations = HttpContext.Current.Request.QueryString["translations"] != null ? HttpContext.Current.Request.QueryString["translations"].ToString().ToLower() == "true" : false;
            bool deleted = HttpContext.Current.Request.QueryString["deleted"] != null ? HttpContext.Current.Request.QueryString["deleted"].ToString().ToLower() == "true" : false;
            bool customerCreatedCategories = HttpContext.Current.Request.QueryString["customerCreatedCategories"] != null ? HttpContext.Current.Request.QueryString["customerCreatedCategories"].ToString().ToLower() == "true" : false;
            bool productsWithoutWebshop = HttpContext.Current.Request.QueryString["productsWithoutWebshop"] != null ? HttpContext.Current.Request.QueryString["productsWithoutWebshop"].ToString().ToLower() == "true" : false;
            bool filterBatchProducts = HttpContext.Current.Request.QueryString["filterBatchProducts"] != null ? HttpContext.Current.Request.QueryString["filterBatchProducts"].ToString().ToLower() == "true" : false;
            bool noEmptyCategories = HttpContext.Current.Request.QueryString["noEmptyCategories"] != null ? HttpContext.Current.Request.QueryString["noEmptyCategories"].ToString().ToLower() == "true" : false;
            int? customerId = null;
            int outValueCustomerId = 0;
            if (HttpContext.Current.Request.QueryString["customerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["customerID"].ToString(), out outValueCustomerId))
            {
                customerId = outValueCustomerId;
            }
            int? childCustomerID = null;
            int outValuechildCustomerId = 0;
            if (HttpContext.Current.Request.QueryString["childCustomerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["childCustomerID"].ToString(), out outValuechildCustomerId))
            {
                childCustomerID = outValuechildCustomerId;
            }
            int? existsOnWebshopCustomerID = null;
            int outValueexistsOnWebshopCustomerID = 0;
            if (HttpContext.Current.Request.QueryString["existsOnWebshopCustomerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["existsOnWebshopCustomerID"].ToString(), out outValueexistsOnWebshopCustomerID))
            {
                existsOnWebshopCustomerID = outValueexistsOnWebshopCustomerID;
            }
            int? supplierID = null;
            int outValueSupplierID = 0;
            if (HttpContext.Current.Request.QueryString["supplierID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["supplierID"].ToString(), out outValueSupplierID))
            {
                supplierID = outValueSupplierID;
            }
            int? productsWithoutWebshopCustomerID = null;
            int outValueProductsWithoutWebshopCustomerID = 0;
            if (HttpContext.Current.Request.QueryString["productsWithoutWebshopCustomerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["productsWithoutWebshopCustomerID"].ToString(), out outValueProductsWithoutWebshopCustomerID))
            {
                productsWithoutWebshopCustomerID = outValueProductsWithoutWebshopCustomerID;
            }
            BasePagingClass<Category> basePagingClass = ApplyPaging("Category");
            // Only a page size of exactly 20 is replaced with 100. For example, 20 gives 100,
            // while 10 or 50 are passed on unchanged.
            if(basePagingClass.PageSize== 20)
            {
                basePagingClass.PageSize = 100;
            }
            // Fourteen positional arguments: the twelve filters of getCategories in the same
            // order, then page size and page index last.
            var categories = new DataLayer.Categories().FetchCategoriesWithPagination(languageId, translations, deleted, customerId, customerCreatedCategories, existsOnWebshopCustomerID, childCustomerID, supplierID, productsWithoutWebshop, productsWithoutWebshopCustomerID, filterBatchProducts, noEmptyCategories, basePagingClass.PageSize, basePagingClass.PageIndex);
            if (categories.Count == 0)
            {
                basePagingClass.TotalItemsCount = 0;
            }
            else
            {
                // As in GetCategoriesWithPagination, the total comes from row 0 only, and a null
                // there reports 0.
                basePagingClass.TotalItemsCount = categories[0].TotalItemsCount.HasValue ? categories[0].TotalItemsCount.Value : 0;
                // ToList is needed so that the lazy Select actually runs and clears
                // TotalItemsCount on each row.
                categories.Select(p => { p.TotalItemsCount = null; return p; }).ToList();
            }
            basePagingClass.ItemsCollection = categories;
            return basePagingClass;
        }


        #region "PackingType"
        /// <summary>
        /// Get Product Specifications for admin Packing Type dropdown
        /// </summary>
        /// <returns>Packing Type Specifications with id and name</returns>
        [HttpGet, Route("api/{language_id}/Categories/PackingType")]
        public DataTable GetPackingType()
        {
            // Returns the data layer's DataTable directly, so the response shape follows that
            // table's columns rather than a model type.
            return new DataLayer.Categories().GetPackingInfo();
        }
        #endregion
    }
}
