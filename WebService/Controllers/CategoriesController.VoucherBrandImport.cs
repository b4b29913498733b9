/*
 * Fetches a bearer token from the voucher service, then requests its brand list and passes each
 * brand to the data layer to be stored as a category. Both requests share one HttpClient, and the
 * second needs the token from the first, so they must run in this order. A non-success status on
 * either request throws before any brand is stored, and an exception while storing ends the loop
 * at that brand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Models;
using DataLayer;
using Microsoft.CSharp;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebService.Controllers
{
    /// <summary>
    /// Manage Categories for items
    /// </summary>
    public partial class CategoriesController : BaseController<Category>
    {
        /// <summary>
        /// Get brand list from the voucher service and save the brands as categories
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/{language_id}/Categories/GetBrandList")]
        public async Task GetBrandList()
        {
            using (HttpClient client = new HttpClient())
            {
                //Voucher_Token_Api Call  
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, VoucherApiUrl + "get_token");
                request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
                                           {
                                                 { TokenUserName, TokenPassword }

                                            });
                request.Headers.Add("Accept", "application/json");
                var response = await client.SendAsync(request);
                // Throws HttpRequestException for any non-2xx status, so no brand request is made
                // without a token.
                response.EnsureSuccessStatusCode();
                string tokenResponseJson = await response.Content.ReadAsStringAsync();
                var tokenResponse = JsonConvert.DeserializeObject<dynamic>(tokenResponseJson);
                string rawToken = tokenResponse.token;
                char openBrace = '{';
                char closeBrace = '}';
                // Every brace is removed wherever it occurs, so a token of "{abc}" becomes "abc".
                string tokenWithoutOpenBrace = rawToken.Replace(openBrace.ToString(), "");
                string token = tokenWithoutOpenBrace.Replace(closeBrace.ToString(), "");

                //Voucher_CategoryAPI Code
                string brandListUrl = VoucherApiUrl + "get_brand_list";
                HttpRequestMessage request2 = new HttpRequestMessage(HttpMethod.Get, brandListUrl);
                // The cleaned token is sent as a Bearer Authorization header; the brand request
                // carries no Accept header.
                request2.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var response2 = await client.SendAsync(request2);
                response2.EnsureSuccessStatusCode();
                string jsonData = await response2.Content.ReadAsStringAsync();

                var result = JsonConvert.DeserializeObject<dynamic>(jsonData);
                var data = result.data;
                try
                {
                    //Voucher_Category List Array
                    int id = 0;
                    string brand_name = string.Empty;
                    string type = string.Empty;
                    string created = string.Empty;

                    foreach (var item in data)
                    {
                        // When an item has no id, the previous item's id is reused, or 0 for the
                        // first item.
                        if (item.id != null)
                        {
                            id = item.id;
                        }

                        brand_name = item.brand_name;
                        type = item.type;
                        created = item.created;

                        // A new data-layer instance is created for each brand.
                        new DataLayer.Categories().InsertBrandCategory(id, brand_name, type, created);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


    }

}
