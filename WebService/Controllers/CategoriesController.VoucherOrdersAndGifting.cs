/*
 * Provides Web API endpoints for voucher product listings, country names, pushing order details to
 * an external voucher service, and saving and reading gifting details. Each endpoint creates a new
 * Categories data-layer object and either returns its DataTable as is or maps its rows into model
 * objects. PushOrderDetails loads an order's rows. For each row it serializes a details object,
 * requests a token from VoucherApiUrl plus "get_token", and posts the JSON to "voucher_request".
 * Each successful response is stored with InsertOrderResponse.
 */
using DataLayer;
using Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web.Configuration;
using System.Web.Http;

namespace WebService.Controllers
{
    public partial class CategoriesController : BaseController<Category>
    {
        /// <summary>
        /// Builds one VoucherProducts per row of the brand's mapping table. The id,
        /// external_parent_product_id and MappingId columns are parsed from their string form, so a
        /// DBNull value (which becomes an empty string) makes Convert.ToInt32 throw a
        /// FormatException. Prices, expiry and image columns are copied as strings without parsing.
        /// </summary>
        [HttpGet]
        [Route("api/{language_id}/Categories/GetBrandProductMappingList")]
        public List<VoucherProducts> GetBrandProductMappingList(string BrandId)
        {
            List<VoucherProducts> responseobj = new List<VoucherProducts>();
            try
            {
                DataTable dtblBrandProductMapping = new Categories().GetBrandProductMappingList(BrandId);
                foreach (DataRow objDataRow in dtblBrandProductMapping.Rows)
                {
                    VoucherProducts objVoucherProducts = new VoucherProducts();
                    objVoucherProducts.id = Convert.ToInt32(objDataRow["id"].ToString());
                    objVoucherProducts.external_product_id = objDataRow["external_product_id"].ToString();
                    objVoucherProducts.external_parent_product_id = Convert.ToInt32(objDataRow["external_parent_product_id"].ToString());
                    objVoucherProducts.category = objDataRow["category"].ToString();
                    objVoucherProducts.sku = objDataRow["sku"].ToString();
                    objVoucherProducts.name = objDataRow["name"].ToString();
                    objVoucherProducts.description = objDataRow["description"].ToString();
                    objVoucherProducts.TYPE = objDataRow["TYPE"].ToString();
                    objVoucherProducts.brandName = objDataRow["brandName"].ToString();
                    objVoucherProducts.currency_code = objDataRow["currency_code"].ToString();
                    objVoucherProducts.currency_symbol = objDataRow["currency_symbol"].ToString();
                    objVoucherProducts.currency_numericCode = objDataRow["currency_numericCode"].ToString();
                    objVoucherProducts.url = objDataRow["url"].ToString();
                    objVoucherProducts.minPrice = objDataRow["minPrice"].ToString();
                    objVoucherProducts.maxPrice = objDataRow["maxPrice"].ToString();
                    objVoucherProducts.thumbnail = objDataRow["thumbnail"].ToString();
                    objVoucherProducts.mobile = objDataRow["mobile"].ToString();
                    // The "base" column is stored in the property named basee.
                    objVoucherProducts.basee = objDataRow["base"].ToString();
                    objVoucherProducts.small = objDataRow["small"].ToString();
                    objVoucherProducts.expiry = objDataRow["expiry"].ToString();
                    objVoucherProducts.MappingId = Convert.ToInt32(objDataRow["MappingId"].ToString());
                    responseobj.Add(objVoucherProducts);
                }
            }
            catch (Exception e)
            {
                // A failure on any row abandons the whole list, and the exception reaches the
                // caller instead of a partial result.
                throw e;
            }

            return responseobj;
        }
        /// <summary>
        /// Returns the data layer's DataTable directly, so the response shape follows whatever
        /// columns that query yields.
        /// </summary>
        [HttpGet]
        [Route("api/{language_id}/Categories/GetCountryName")]
        public DataTable GetCountryName()
        {
            return new Categories().GetCountryName();
        }


        /// <summary>
        /// Sends every row of the order to the voucher service, one request pair per row. The rows
        /// are handled sequentially and each one is awaited before the next starts.
        /// </summary>
        [HttpGet]
        [Route("api/{language_id}/Categories/PushOrderDetails")]
        public async Task PushOrderDetails(int OrderId)
        {
            DataTable orderDetails = new Categories().GetOrderDetails(OrderId);
            string jsondata = string.Empty;
            // A single details object is reused for all rows. Every iteration overwrites each
            // field before serializing, so each payload reflects only the current row.
            CustomerVoucherDetails objCustomerVoucherDetails = new CustomerVoucherDetails();
            // An order with no rows finishes without making any HTTP call.
            if (orderDetails.Rows.Count > 0)
            {
                for (int i = 0; i < orderDetails.Rows.Count; i++)
                {
                    objCustomerVoucherDetails.brand_name = orderDetails.Rows[i]["brand_name"].ToString();
                    objCustomerVoucherDetails.type = orderDetails.Rows[i]["type"].ToString();
                    objCustomerVoucherDetails.category = orderDetails.Rows[i]["category"].ToString();
                    objCustomerVoucherDetails.quantity = orderDetails.Rows[i]["quantity"].ToString();
                    objCustomerVoucherDetails.payment_status = orderDetails.Rows[i]["payment_status"].ToString();
                    objCustomerVoucherDetails.created_by = orderDetails.Rows[i]["created_by"].ToString();
                    objCustomerVoucherDetails.STATUS = orderDetails.Rows[i]["STATUS"].ToString();
                    objCustomerVoucherDetails.action = orderDetails.Rows[i]["action"].ToString();
                    objCustomerVoucherDetails.user_name = orderDetails.Rows[i]["user_name"].ToString();
                    objCustomerVoucherDetails.created_by_name = orderDetails.Rows[i]["created_by_name"].ToString();
                    objCustomerVoucherDetails.voucher_type = orderDetails.Rows[i]["voucher_type"].ToString();
                    objCustomerVoucherDetails.payment_received = orderDetails.Rows[i]["payment_received"].ToString();
                    objCustomerVoucherDetails.source = orderDetails.Rows[i]["source"].ToString();
                    objCustomerVoucherDetails.source_id = orderDetails.Rows[i]["source_id"].ToString();
                    objCustomerVoucherDetails.company_name = orderDetails.Rows[i]["company_name"].ToString();
                    objCustomerVoucherDetails.kart_type = orderDetails.Rows[i]["kart_type"].ToString();
                    objCustomerVoucherDetails.discount = orderDetails.Rows[i]["discount"].ToString();
                    objCustomerVoucherDetails.issuance_fee = orderDetails.Rows[i]["issuance_fee"].ToString();
                    objCustomerVoucherDetails.total = orderDetails.Rows[i]["total"].ToString();
                    objCustomerVoucherDetails.company_id = orderDetails.Rows[i]["company_id"].ToString();
                    objCustomerVoucherDetails.validity = orderDetails.Rows[i]["validity"].ToString();
                    objCustomerVoucherDetails.brandId = orderDetails.Rows[i]["brandId"].ToString();
                    objCustomerVoucherDetails.denomination = orderDetails.Rows[i]["denomination"].ToString();
                    objCustomerVoucherDetails.authentication_type = orderDetails.Rows[i]["authentication_type"].ToString();
                    // Formats the date as day/month/year with the day and month padded to two
                    // digits, so day 5 of month 3 gives "05/03/" followed by the four-digit year.
                    // A DBNull in this column fails the DateTime cast with an
                    // InvalidCastException.
                    objCustomerVoucherDetails.start_date = ((DateTime)orderDetails.Rows[i]["start_date"]).Day.ToString("00") + "/" + ((DateTime)orderDetails.Rows[i]["start_date"]).Month.ToString("d2") + "/" + ((DateTime)orderDetails.Rows[i]["start_date"]).Year.ToString();
                    objCustomerVoucherDetails.issuance_date = ((DateTime)orderDetails.Rows[i]["issuance_date"]).Day.ToString("00") + "/" + ((DateTime)orderDetails.Rows[i]["issuance_date"]).Month.ToString("d2") + "/" + ((DateTime)orderDetails.Rows[i]["issuance_date"]).Year.ToString();
                    objCustomerVoucherDetails.product_id = orderDetails.Rows[i]["product_id"].ToString();
                    objCustomerVoucherDetails.mobile_number = orderDetails.Rows[i]["mobile_number"].ToString();
                    objCustomerVoucherDetails.email = orderDetails.Rows[i]["email"].ToString();
                    objCustomerVoucherDetails.ItemName = orderDetails.Rows[i]["ItemName"].ToString();
                    // The JSON is built before any network call, so the same string is both posted
                    // and stored alongside the response.
                    jsondata = JsonConvert.SerializeObject(objCustomerVoucherDetails);
                    try
                    {
                        // Sets TLS 1.2 for the whole process, and this is repeated on every row.
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                        using (HttpClient client = new HttpClient())
                        {
                            // A fresh token is requested for every row rather than once per order.
                            var request = new HttpRequestMessage(HttpMethod.Post, VoucherApiUrl + "get_token");
                            // The form body holds one pair, whose key is the TokenUserName value
                            // and whose value is TokenPassword.
                            request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
                            {
                                { TokenUserName, TokenPassword },
                            });
                            request.Headers.Add("Accept", "application/json");
                            var response = await client.SendAsync(request);
                            // A non-success token response throws HttpRequestException, which
                            // stops the remaining rows from being sent.
                            response.EnsureSuccessStatusCode();
                            string tokenResponseJson = await response.Content.ReadAsStringAsync();
                            // The token is read from the "token" property of the JSON reply, and
                            // any braces are stripped, so "{abc}" becomes "abc".
                            dynamic tokenResponse = JsonConvert.DeserializeObject(tokenResponseJson);
                            string rawToken = tokenResponse.token;
                            char openBrace = '{';
                            char closeBrace = '}';
                            string tokenWithoutOpenBrace = rawToken.Replace(openBrace.ToString(), "");
                            string token = tokenWithoutOpenBrace.Replace(closeBrace.ToString(), "");
                            using (HttpClient client2 = new HttpClient())
                            {
                                client2.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");
                                // The token is sent as the raw Authorization value with no scheme
                                // prefix, which is why it is added without header validation.
                                client2.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", token);
                                var content = new StringContent(jsondata, Encoding.UTF8, "application/json");
                                response = await client2.PostAsync(VoucherApiUrl + "voucher_request", content);
                                string responseBody = await response.Content.ReadAsStringAsync();
                                // Only a success status is recorded, with the order id, the
                                // response body and the sent JSON. A failed voucher request is
                                // dropped silently and the loop moves on to the next row.
                                if (response.IsSuccessStatusCode)
                                {
                                    new Categories().InsertOrderResponse(OrderId, responseBody, jsondata);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception ends processing of the remaining rows. Responses already
                        // recorded for earlier rows stay in place.
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Hands the whole gifting request to the data layer. It returns an empty string on
        /// success, and any data-layer exception propagates to the caller.
        /// </summary>
        [HttpPost]
        [Route("api/{language_id}/Categories/InsertGiftingDetails")]
        public string InsertGiftingDetails(GiftingRequest ObjGiftingRequest)
        {
            try
            {
                new Categories().InsertGiftingDetails(ObjGiftingRequest);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return string.Empty;
        }


        /// <summary>
        /// Returns the gifting rows for the given cart id. The empty table created first is only a
        /// placeholder: on failure the exception propagates, so the empty table is never returned.
        /// </summary>
        [HttpGet]
        [Route("api/{language_id}/Categories/GetGiftingDetails")]
        public DataTable GetGiftingDetails(int ShoppingCartID)
        {
            DataTable dtGiftingDetails = new DataTable();
            try
            {
                dtGiftingDetails = new Categories().GetGiftingDetails(ShoppingCartID);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dtGiftingDetails;
        }
    }
}
