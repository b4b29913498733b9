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
        [HttpGet]
        [Route("api/{language_id}/Categories/GetBrandProductMappingList")]
        public List<VoucherProducts> GetBrandProductMappingList(string BrandId)
        {
            List<VoucherProducts> TimeZone = new List<VoucherProducts>();
            try
            {
                DataTable objTimeZone = new DataTable();
                objTimeZone = new Categories().GetBrandProductMappingList(BrandId);
                foreach (DataRow objDataRow in objTimeZone.Rows)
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
                    objVoucherProducts.basee = objDataRow["base"].ToString();
                    objVoucherProducts.small = objDataRow["small"].ToString();
                    objVoucherProducts.expiry = objDataRow["expiry"].ToString();
                    objVoucherProducts.MappingId = Convert.ToInt32(objDataRow["MappingId"].ToString());
                    TimeZone.Add(objVoucherProducts);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return TimeZone;
        }
        [HttpGet]
        [Route("api/{language_id}/Categories/GetCountryName")]
        public DataTable GetCountryName()
        {
            DataTable result = new Categories().GetCountryName();
            return result;
        }


        [HttpGet]
        [Route("api/{language_id}/Categories/PushOrderDetails")]
        public async Task PushOrderDetails(int OrderId)
        {
            string result = string.Empty;
            DataTable ds = new DataTable();
            ds = new Categories().GetOrderDetails(OrderId);
            string jsondata = string.Empty;
            CustomerVoucherDetails objCustomerVoucherDetails = new CustomerVoucherDetails();
            if (ds.Rows.Count > 0)
            {
                for (int i = 0; i < ds.Rows.Count; i++)
                {
                    objCustomerVoucherDetails.brand_name = ds.Rows[i]["brand_name"].ToString();
                    objCustomerVoucherDetails.type = ds.Rows[i]["type"].ToString();
                    objCustomerVoucherDetails.category = ds.Rows[i]["category"].ToString();
                    objCustomerVoucherDetails.quantity = ds.Rows[i]["quantity"].ToString();
                    objCustomerVoucherDetails.payment_status = ds.Rows[i]["payment_status"].ToString();
                    objCustomerVoucherDetails.created_by = ds.Rows[i]["created_by"].ToString();
                    objCustomerVoucherDetails.STATUS = ds.Rows[i]["STATUS"].ToString();
                    objCustomerVoucherDetails.action = ds.Rows[i]["action"].ToString();
                    objCustomerVoucherDetails.user_name = ds.Rows[i]["user_name"].ToString();
                    objCustomerVoucherDetails.created_by_name = ds.Rows[i]["created_by_name"].ToString();
                    objCustomerVoucherDetails.voucher_type = ds.Rows[i]["voucher_type"].ToString();
                    objCustomerVoucherDetails.payment_received = ds.Rows[i]["payment_received"].ToString();
                    objCustomerVoucherDetails.source = ds.Rows[i]["source"].ToString();
                    objCustomerVoucherDetails.source_id = ds.Rows[i]["source_id"].ToString();
                    objCustomerVoucherDetails.company_name = ds.Rows[i]["company_name"].ToString();
                    objCustomerVoucherDetails.kart_type = ds.Rows[i]["kart_type"].ToString();
                    objCustomerVoucherDetails.discount = ds.Rows[i]["discount"].ToString();
                    objCustomerVoucherDetails.issuance_fee = ds.Rows[i]["issuance_fee"].ToString();
                    objCustomerVoucherDetails.total = ds.Rows[i]["total"].ToString();
                    objCustomerVoucherDetails.company_id = ds.Rows[i]["company_id"].ToString();
                    objCustomerVoucherDetails.validity = ds.Rows[i]["validity"].ToString();
                    objCustomerVoucherDetails.brandId = ds.Rows[i]["brandId"].ToString();
                    objCustomerVoucherDetails.denomination = ds.Rows[i]["denomination"].ToString();
                    objCustomerVoucherDetails.authentication_type = ds.Rows[i]["authentication_type"].ToString();
                    objCustomerVoucherDetails.start_date = ((DateTime)ds.Rows[i]["start_date"]).Day.ToString("00") + "/" + ((DateTime)ds.Rows[i]["start_date"]).Month.ToString("d2") + "/" + ((DateTime)ds.Rows[i]["start_date"]).Year.ToString();
                    objCustomerVoucherDetails.issuance_date = ((DateTime)ds.Rows[i]["issuance_date"]).Day.ToString("00") + "/" + ((DateTime)ds.Rows[i]["issuance_date"]).Month.ToString("d2") + "/" + ((DateTime)ds.Rows[i]["issuance_date"]).Year.ToString();
                    objCustomerVoucherDetails.product_id = ds.Rows[i]["product_id"].ToString();
                    objCustomerVoucherDetails.mobile_number = ds.Rows[i]["mobile_number"].ToString();
                    objCustomerVoucherDetails.email = ds.Rows[i]["email"].ToString();
                    objCustomerVoucherDetails.ItemName = ds.Rows[i]["ItemName"].ToString();
                    jsondata = JsonConvert.SerializeObject(objCustomerVoucherDetails);
                    string Data = jsondata;
                    try
                    {
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                        using (HttpClient client = new HttpClient())
                        {
                            var request = new HttpRequestMessage(HttpMethod.Post, VocuherApiUrl + "get_token");
                            request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
                            {
                                { TokenUserName, TokenPassword },
                            });
                            request.Headers.Add("Accept", "application/json");
                            var response = await client.SendAsync(request);
                            response.EnsureSuccessStatusCode();
                            string bearerToken = await response.Content.ReadAsStringAsync();
                            dynamic bearerTokenresult = JsonConvert.DeserializeObject(bearerToken);
                            string bearerTokendata = bearerTokenresult.token;
                            char charToRemove = '{';
                            char charToRemove2 = '}';
                            string bearerReplace1 = bearerTokendata.Replace(charToRemove.ToString(), "");
                            string bearerReplace2 = bearerReplace1.Replace(charToRemove2.ToString(), "");
                            using (HttpClient client2 = new HttpClient())
                            {
                                client2.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");
                                client2.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", bearerReplace2);
                                var content = new StringContent(Data, Encoding.UTF8, "application/json");
                                response = await client2.PostAsync(VocuherApiUrl + "voucher_request", content);
                                var responses = response;
                                string responseBody = await responses.Content.ReadAsStringAsync();
                                if (responses.IsSuccessStatusCode)
                                {
                                    new Categories().InsertOrderResponse(OrderId, responseBody, Data);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        [HttpPost]
        [Route("api/{language_id}/Categories/InsertGiftingDetails")]
        public string InsertGiftingDetails(GiftingRequest ObjGiftingRequest)
        {
            string result = string.Empty;
            try
            {
                new Categories().InsertGiftingDetails(ObjGiftingRequest);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }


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
