/*
 * Fetches brand-to-product relations from the voucher API and stores each one through the data
 * layer. The action first posts credentials to the token endpoint and reads the token from the
 * JSON reply. It then strips braces from that token and sends it as a bearer token to the relation
 * endpoint. Each entry in the reply's data array is passed to InsertbrandproductMapping. The two
 * requests must run in this order, because the second needs the token from the first.
 */
using ExcelDataReader;
using log4net;
using Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Routing;

namespace WebService.Controllers
{
    public partial class CategoriesController : BaseController<Category>
    {
        /// <summary>
        /// Returns no body, so a failure reaches the caller only as an exception from a status
        /// check, JSON access or the data layer.
        /// </summary>
        [HttpGet]
        [Route("api/{language_id}/Categories/GetBrandProductMapping")]
        public async Task GetBrandProductMapping()
        {
            using (HttpClient client = new HttpClient())
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, VoucherApiUrl + "get_token")
                {
                    Content = new FormUrlEncodedContent(new Dictionary<string, string>
                        {
                            {TokenUserName,TokenPassword}
                        })
                };
                request.Headers.Add("Accept", "application/json");
                HttpResponseMessage response = await client.SendAsync(request);
                // Throws on a non-success status, so no token parsing is attempted after a failed
                // login.
                response.EnsureSuccessStatusCode();

                // Get the response
                string tokenResponseJson = await response.Content.ReadAsStringAsync();

                // Deserialize the JSON response
                dynamic tokenResponse = JsonConvert.DeserializeObject<dynamic>(tokenResponseJson);

                // Get the token from the response
                string rawToken = tokenResponse.token;

                // To Replace Opening and Closing, Curly Bracket with Empty String before send into API
                char openBrace = '{';
                char closeBrace = '}';
                string tokenWithoutOpenBrace = rawToken.Replace(openBrace.ToString(), "");
                // Removes braces anywhere in the token, not just at its ends: for example "{ab}c"
                // becomes "abc".
                string token = tokenWithoutOpenBrace.Replace(closeBrace.ToString(), "");
                string brandProductRelationUrl = VoucherApiUrl + "get_relation/brand_product";
                using (HttpClient client2 = new HttpClient())
                {
                    HttpRequestMessage request2 = new HttpRequestMessage(HttpMethod.Get, brandProductRelationUrl);
                    // The relation request is sent with the token as a bearer credential.
                    request2.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                    var response2 = await client2.SendAsync(request2);
                    response2.EnsureSuccessStatusCode();

                    // Get the response
                    string jsonData = await response2.Content.ReadAsStringAsync();

                    // Deserialize the JSON response
                    dynamic result = JsonConvert.DeserializeObject<dynamic>(jsonData);

                    try
                    {

                        dynamic data = result.data;
                        // These are declared outside the loop, so an item whose id, brand_id or
                        // product_id reads null reuses the previous item's value. The first item
                        // falls back to 0 or an empty string instead.
                        int id = 0;
                        string brand_id = string.Empty;
                        string product_id = string.Empty;
                        string created = string.Empty;
                        // Access and process the retrieved data
                        foreach (var item in data)
                        {
                            if (item.id != null)
                            {
                                id = item.id;
                            }
                            if (item.brand_id != null)
                            {
                                brand_id = item.brand_id;
                            }
                            if (item.product_id != null)
                            {
                                product_id = item.product_id;
                            }
                            // Assigned without a null check, so created may be null when passed to
                            // the insert.
                            created = item.created;
                            // Makes one insert call per item, each on a new data-layer object.
                            new DataLayer.Categories().InsertbrandproductMapping(id, brand_id, product_id, created);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure stops the loop, and rows already inserted for earlier items
                        // remain stored.
                        throw ex;
                    }
                }
            }
        }
    }
}
