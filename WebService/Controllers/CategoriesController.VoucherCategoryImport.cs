/*
 * Imports voucher categories from an external voucher API into the data layer. The GET action
 * first posts to the API's get_token endpoint, reads the token from the JSON reply and strips its
 * braces. It then calls get_category_list with that token as a Bearer header. Each element of the
 * reply's data array is mapped onto a VoucherCategories object, with absent ids defaulting to 0,
 * and passed to Categories.InsertVoucherCategory.
 */
using DataLayer;
using Microsoft.CSharp.RuntimeBinder;
using Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
namespace WebService.Controllers
{
    public partial class CategoriesController : BaseController<Category>
    {
        /// <summary>
        /// The action returns a Task with no value, so the caller gets an empty response once every
        /// category is inserted, or an error if any step throws.
        /// </summary>
        [HttpGet]
        [Route("api/{language_id}/Categories/GetCategoryList")]
        public async Task GetCategoryList()
        {
            using (HttpClient client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, VoucherApiUrl + "get_token");
                // The form body holds one field, named by TokenUserName and carrying TokenPassword
                // as its value.
                request.Content = new FormUrlEncodedContent(new Dictionary<string, string> {
                            { TokenUserName,TokenPassword }
                        });

                request.Headers.Add("Accept", "application/json");

                var response = await client.SendAsync(request);
                // A non-2xx status throws here, so the category list is never requested without a
                // token.
                response.EnsureSuccessStatusCode();
                string tokenResponseJson = await response.Content.ReadAsStringAsync();
                dynamic tokenResponse = JsonConvert.DeserializeObject<dynamic>(tokenResponseJson);
                string rawToken = tokenResponse.token;
                char openBrace = '{';
                char closeBrace = '}';
                // Every '{' and '}' anywhere in the token is removed before it is used as the
                // Bearer credential; for example, "{abc}" becomes "abc".
                string  tokenWithoutOpenBrace = rawToken.Replace(openBrace.ToString(), "");
                string token = tokenWithoutOpenBrace.Replace(closeBrace.ToString(), "");
                string categoryListUrl = VoucherApiUrl + "get_category_list";
                using (HttpClient client2 = new HttpClient())
                {
                    var request2 = new HttpRequestMessage(HttpMethod.Get, categoryListUrl);
                    request2.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    response = await client2.SendAsync(request2);
                    response.EnsureSuccessStatusCode();
                    var jsonData = await response.Content.ReadAsStringAsync();
                    dynamic result = JsonConvert.DeserializeObject<dynamic>(jsonData);
                    dynamic data = result.data;
                    try
                    {
                        // One instance is created before the loop, and each item overwrites all of
                        // its fields before it is passed to InsertVoucherCategory.
                        VoucherCategories respObj = new VoucherCategories();
                        // Items are inserted one at a time in array order, so an exception partway
                        // through leaves the earlier items inserted.
                        foreach (var item in data)
                        {
                            // A null or absent id is stored as 0. Otherwise the value is converted
                            // to int, and that conversion throws if it fails.
                            if ((item.id) != null){
                                respObj.id = (int)(item.id);
                            }
                            else
                            {
                                respObj.id = 0;
                            }
                            if ((item.external_id) != null)
                            {
                                respObj.external_id = (int)(item.external_id);
                            }
                            else
                            {
                                respObj.external_id = 0;
                            }
                            if ((item.parent_external_id) != null)
                            {
                                respObj.parent_external_id = (int)(item.parent_external_id);
                            }
                            else
                            {
                                respObj.parent_external_id = 0;
                            }
                            // String fields are copied as they are, so an absent field gives null.
                            respObj.name = (string)(item.name);
                            respObj.url = (string)(item.url);
                            respObj.description = (string)(item.description);
                            respObj.category_image = (string)(item.category_image);
                            respObj.category_thumbnail = (string)(item.category_thumbnail);
                            respObj.source = (string)(item.source);
                            new Categories().InsertVoucherCategory(respObj);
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
}
