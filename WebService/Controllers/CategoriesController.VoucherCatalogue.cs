/*
 * Serves voucher-catalogue endpoints for the category controller. One action imports
 * category-to-product relations from the remote voucher API at VoucherApiUrl. It first posts for a
 * token, then sends a bearer-authorised GET and stores each returned relation through the
 * Categories data layer. The other actions read voucher categories, brands, products and the
 * products mapped to one category as DataTables from Categories, and copy each row into a model
 * list. The import and the mapping list share data only through whatever store Categories writes
 * to and reads from, so mapping rows appear only after an import has run.
 */
using DataLayer;
using Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Reflection.Emit;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Management;

namespace WebService.Controllers
{
    public partial class CategoriesController : BaseController<Models.Category>
    {
        /// <summary>
        /// Runs the whole import inside the request and returns no body. Because the action returns
        /// a bare Task, Web API answers with no content once every relation has been stored.
        /// </summary>
        [HttpGet]
        [Route("api/{language_id}/Categories/GetCategoryProductMapping")]
        public async Task GetCategoryProductMapping()
        {
            using (HttpClient client = new HttpClient())
            {
                // The token request is a form-encoded POST to VoucherApiUrl + "get_token".
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, VoucherApiUrl + "get_token");
                // The form body holds a single field whose name is the value of TokenUserName and
                // whose value is TokenPassword.
                request.Content = new FormUrlEncodedContent(new Dictionary<string, string>()
                            {
                                { TokenUserName, TokenPassword},
                            });
                request.Headers.Add("Accept", "application/json");
                HttpResponseMessage response = await client.SendAsync(request);
                // A non-success status throws here, before anything is parsed or written, so a
                // failed login stores no mappings.
                response.EnsureSuccessStatusCode();
                string tokenResponseJson = await response.Content.ReadAsStringAsync();
                dynamic tokenResponse = JsonConvert.DeserializeObject(tokenResponseJson);
                // The token is read from the "token" property of the JSON reply. If that property
                // is absent, rawToken is null and the Replace call below throws.
                string rawToken = tokenResponse.token;
                // Every '{' and '}' is removed from the token, wherever it appears in the string.
                // For example, "{ab}c" becomes "abc", and that stripped value is what goes into
                // the Bearer header.
                var openBrace = '{';
                var closeBrace = '}';
                string tokenWithoutOpenBrace = rawToken.Replace(openBrace.ToString(), "");
                string token = tokenWithoutOpenBrace.Replace(closeBrace.ToString(), "");
                // The relation path is appended directly to VoucherApiUrl, with no separator
                // added.
                string categoryProductRelationUrl = VoucherApiUrl + "get_relation/category_product";
                // A second client is used for the authorised call, with only the Authorization
                // header set on the request.
                using (HttpClient client1 = new HttpClient())
                {

                    HttpRequestMessage request1 = new HttpRequestMessage(HttpMethod.Get, categoryProductRelationUrl);
                    request1.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    HttpResponseMessage response1 = await client1.SendAsync(request1);
                    // A rejected token or other error status throws here, so nothing from this
                    // call is inserted.
                    response1.EnsureSuccessStatusCode();
                    string jsonData = await response1.Content.ReadAsStringAsync();
                    try
                    {
                        dynamic result = JsonConvert.DeserializeObject(jsonData);
                        dynamic data = result.data;
                        // These variables live outside the loop and are only overwritten when the
                        // item's field is non-null. An item missing id, category_id or product_id
                        // therefore reuses the previous item's value, or 0 or "" for the first
                        // item.
                        int id = 0;
                        string category_id = string.Empty, product_id = string.Empty, created = string.Empty;
                        foreach (dynamic item in data)
                        {
                            if (item.id != null)
                            {
                                id = item.id;
                            }
                            if (item.category_id != null)
                            {
                                category_id = item.category_id;
                            }
                            if (item.product_id != null)
                            {
                                product_id = item.product_id;
                            }
                            // created is assigned even when the item's value is null, unlike the
                            // three fields above.
                            created = item.created;
                            // Each relation is inserted as soon as it is read, with a new
                            // Categories instance each time. If a later item fails, the rows
                            // inserted before it remain and the exception leaves the action.
                            new Categories().InsertCategoryProductMapping(id, category_id, product_id, created);
                        }

                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        [HttpGet]
        [Route("api/{language_id}/Categories/GetVoucherCategoryList")]
        public List<Models.VoucherCategories> GetVoucherCategoryList()
        {
            // An empty table yields an empty list rather than null.
            var responseobj = new List<Models.VoucherCategories>();

            try
            {
                DataTable dtblVoucherCategory = new Categories().GetVoucherCategoryList();

                foreach (DataRow dr in dtblVoucherCategory.Rows)
                {
                    Models.VoucherCategories objVoucher = new Models.VoucherCategories();
                    // Integer columns go through ToString and then Convert.ToInt32, so a DBNull
                    // value becomes "" and throws FormatException. Those columns must therefore be
                    // non-null in every row. Text columns below instead turn DBNull into "".
                    objVoucher.CategoryID = Convert.ToInt32(dr["CategoryID"].ToString());
                    objVoucher.id = Convert.ToInt32(dr["id"].ToString());
                    objVoucher.parent_external_id = Convert.ToInt32(dr["parent_external_id"].ToString());
                    objVoucher.name = dr["name"].ToString();
                    objVoucher.url = dr["url"].ToString();
                    objVoucher.description = dr["description"].ToString();
                    objVoucher.category_image = dr["category_image"].ToString();
                    objVoucher.category_thumbnail = dr["category_thumbnail"].ToString();
                    objVoucher.source = dr["source"].ToString();
                    objVoucher.external_id = Convert.ToInt32(dr["external_id"].ToString());
                    objVoucher.category = dr["category"].ToString();
                    // Rows keep the order in which the DataTable returns them.
                    responseobj.Add(objVoucher);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }


            return responseobj;
        }

        [HttpGet]
        [Route("api/{language_id}/Categories/GetVoucherBrandList")]
        public List<Models.VoucherBrand> GetVoucherBrandList()
        {
            // Same row-to-model copy as the category list. BrandID and ID must hold integer text,
            // while created and CreatedOn are passed on as strings without parsing.
            var responseobj = new List<Models.VoucherBrand>();

            try
            {
                DataTable dtblVoucherBrand = new Categories().GetVoucherBrandList();

                foreach (DataRow dr in dtblVoucherBrand.Rows)
                {
                    Models.VoucherBrand objVoucher = new Models.VoucherBrand();
                    // A DBNull or non-numeric BrandID or ID throws FormatException, and the whole
                    // call fails with no partial list.
                    objVoucher.BrandID = Convert.ToInt32(dr["BrandID"].ToString());
                    objVoucher.ID = Convert.ToInt32(dr["ID"].ToString());
                    objVoucher.brand_name = dr["brand_name"].ToString();
                    objVoucher.type = dr["type"].ToString();
                    objVoucher.created = dr["created"].ToString();
                    objVoucher.CreatedOn = dr["CreatedOn"].ToString();
                    responseobj.Add(objVoucher);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return responseobj;
        }
        [HttpGet]
        [Route("api/{language_id}/Categories/GetVoucherProductList")]
        public List<Models.VoucherProducts> GetVoucherProductList()
        {
            // The product list reuses the VoucherProducts model, but the mapping list below also
            // fills MappingId.
            var responseobj = new List<Models.VoucherProducts>();

            try
            {
                DataTable dtblVoucherProduct = new Categories().GetVoucherProductList();

                foreach (DataRow dr in dtblVoucherProduct.Rows)
                {
                    Models.VoucherProducts objProducts = new Models.VoucherProducts();
                   
                   
                    // Only id and external_parent_product_id are parsed as integers.
                    // external_product_id, the prices and the expiry stay as the text the database
                    // returns.
                    objProducts.id = Convert.ToInt32(dr["id"].ToString());
                    objProducts.external_product_id = dr["external_product_id"].ToString();
                    objProducts.external_parent_product_id = Convert.ToInt32(dr["external_parent_product_id"].ToString());
                    objProducts.category = dr["category"].ToString();
                    objProducts.sku = dr["sku"].ToString();
                    objProducts.name = dr["name"].ToString();
                    objProducts.description = dr["description"].ToString();
                    objProducts.TYPE = dr["TYPE"].ToString();
                    objProducts.brandName = dr["brandName"].ToString();
                    objProducts.currency_code = dr["currency_code"].ToString();
                    objProducts.currency_symbol = dr["currency_symbol"].ToString();
                    objProducts.currency_numericCode = dr["currency_numericCode"].ToString();
                    objProducts.url = dr["url"].ToString();
                    objProducts.minPrice = dr["minPrice"].ToString();
                    objProducts.maxPrice = dr["maxPrice"].ToString();
                    objProducts.thumbnail = dr["thumbnail"].ToString();
                    objProducts.mobile = dr["mobile"].ToString();
                    // The "base" column is copied into the model property basee.
                    objProducts.basee = dr["base"].ToString();
                    objProducts.small = dr["small"].ToString();
                    objProducts.expiry = dr["expiry"].ToString();

                    responseobj.Add(objProducts);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return responseobj;
        }

        [HttpGet]
        [Route("api/{language_id}/Categories/GetCategoryProductMappingList")]
        public List<Models.VoucherProducts> GetCategoryProductMappingList(string CategoryId)
        {
            // CategoryId is a plain string parameter and is passed through unchanged to the data
            // layer, which does the filtering.
            var responseobj = new List<Models.VoucherProducts>();

            try
            {
                DataTable dtblCategoryProductMapping = new Categories().GetCategoryProductMappingList(CategoryId);

                foreach (DataRow dr in dtblCategoryProductMapping.Rows)
                {
                    Models.VoucherProducts objProducts = new Models.VoucherProducts();
                    // Row fields are copied exactly as in GetVoucherProductList, including the
                    // "base" to basee copy.
                    objProducts.id = Convert.ToInt32(dr["id"].ToString());
                    objProducts.external_product_id = dr["external_product_id"].ToString();
                    objProducts.external_parent_product_id =Convert.ToInt32(dr["external_parent_product_id"].ToString());
                    objProducts.category = dr["category"].ToString();
                    objProducts.sku = dr["sku"].ToString();
                    objProducts.name = dr["name"].ToString();
                    objProducts.description = dr["description"].ToString();
                    objProducts.TYPE = dr["TYPE"].ToString();
                    objProducts.brandName = dr["brandName"].ToString();
                    objProducts.currency_code = dr["currency_code"].ToString();
                    objProducts.currency_symbol = dr["currency_symbol"].ToString();
                    objProducts.currency_numericCode = dr["currency_numericCode"].ToString();
                    objProducts.url = dr["url"].ToString();
                    objProducts.minPrice = dr["minPrice"].ToString();
                    objProducts.maxPrice = dr["maxPrice"].ToString();
                    objProducts.thumbnail = dr["thumbnail"].ToString();
                    objProducts.mobile = dr["mobile"].ToString();
                    objProducts.basee = dr["base"].ToString();
                    objProducts.small = dr["small"].ToString();
                    objProducts.expiry = dr["expiry"].ToString();
                    // MappingId is the one extra column over the product list. It must hold
                    // integer text in every row, or the call fails with FormatException.
                    objProducts.MappingId = Convert.ToInt32(dr["MappingId"].ToString());
                   

                    responseobj.Add(objProducts);

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }


            // The list holds one entry per returned mapping row. A category with no mappings
            // returns an empty list.
            return responseobj;
        }
    }
}
