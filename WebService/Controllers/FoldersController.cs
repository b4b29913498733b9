/*
 * Exposes the folder endpoints. They list a user's folders, fetch one folder with a page of its
 * products, and create, update, fill and delete folders. Each action creates a new
 * DataLayer.Folders and passes its inputs straight through. The GET actions first read optional
 * filters (customer, currency, folder type) from the query string. A filter becomes null when it
 * is absent or not an integer. GetFolder also works out paging by the same rules as
 * BaseController.ApplyPaging. It then moves the folder's product preview into ItemsCollection
 * before returning the folder.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.UI;
using DataLayer;
using Models;
using WebService.Utils;

namespace WebService.Controllers
{
    public class FoldersController : ApiController
    {
        #region GET
        [HttpGet]
        [Route("api/{language_id}/{user_id}/folders")]
        public List<Folder> GetFolders(int user_id)
        {
            // The language comes from the route values. The as-cast gives null if the stored value
            // is not a string.
            var languageID = RequestContext.RouteData.Values["language_id"] as string;

            int outValueCustomerID;
            int? customerID = null;
            // customerID stays null unless the parameter is present and parses as an integer, so
            // customerID=abc counts as no filter.
            if (HttpContext.Current.Request.QueryString["customerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["customerID"].ToString(), out outValueCustomerID))
            {
                customerID = outValueCustomerID;
            }

            // An absent foldersType is sent on as an empty string, not null.
            string foldersType = "";
            if (HttpContext.Current.Request.QueryString["foldersType"] != null)
            {
                foldersType = HttpContext.Current.Request.QueryString["foldersType"].ToString();
            }

            int outValueCurrencyID;
            int? currencyID = null;
            if (HttpContext.Current.Request.QueryString["currencyID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["currencyID"].ToString(), out outValueCurrencyID))
            {
                currencyID = outValueCurrencyID;
            }
            
            var folders = new DataLayer.Folders().getFolders(languageID, user_id, false, currencyID, customerID, foldersType);
            // An empty result is swapped for a new empty list; a non-empty list is returned as
            // received.
            if (folders.Count == 0)
            {
                return new List<Folder>();
            }
            else
            {
                return folders;
            }
        }

        [HttpGet]
        [Route("api/{language_id}/folders/{id}")]
        public Folder GetFolder(int id)
        {
            var languageID = RequestContext.RouteData.Values["language_id"] as string;
            // Only a value equal to "true" in any letter case, such as True or TRUE, turns on
            // batch filtering. Any other value, or no value, leaves it off.
            bool filterBatchProducts = HttpContext.Current.Request.QueryString["filterBatchProducts"] != null && HttpContext.Current.Request.QueryString["filterBatchProducts"].ToString().ToLower() == "true";

            int pageSize;
            // A page size below 1 becomes 1, and a missing or unparsable one becomes 20. pageIndex
            // below follows the same rule with a default of 1, so pageIndex=-3 gives page 1.
            if (HttpContext.Current.Request.QueryString["pageSize"] != null && int.TryParse(HttpContext.Current.Request.QueryString["pageSize"].ToString(), out pageSize))
            {
                if (pageSize <= 0)
                {
                    pageSize = 1;
                }
            }
            else
            {
                pageSize = 20;
            }

            int pageIndex;
            if (HttpContext.Current.Request.QueryString["pageIndex"] != null && int.TryParse(HttpContext.Current.Request.QueryString["pageIndex"].ToString(), out pageIndex))
            {
                if (pageIndex <= 0)
                {
                    pageIndex = 1;
                }
            }
            else
            {
                pageIndex = 1;
            }

            int outValueCustomerID;
            int? customerID = null;
            if (HttpContext.Current.Request.QueryString["customerID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["customerID"].ToString(), out outValueCustomerID))
            {
                customerID = outValueCustomerID;
            }

            string foldersType = "";
            if (HttpContext.Current.Request.QueryString["foldersType"] != null)
            {
                foldersType = HttpContext.Current.Request.QueryString["foldersType"].ToString();
            }

            int outValueCurrencyID;
            int? currencyID = null;
            if (HttpContext.Current.Request.QueryString["currencyID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["currencyID"].ToString(), out outValueCurrencyID))
            {
                currencyID = outValueCurrencyID;
            }
            
            int outValueSortBy;
            int? sortBy = null;
            // sortBy and colorID are parsed like customerID: each is null unless present and a
            // valid integer.
            if (HttpContext.Current.Request.QueryString["sortBy"] != null && int.TryParse(HttpContext.Current.Request.QueryString["sortBy"].ToString(), out outValueSortBy))
            {
                sortBy = outValueSortBy;
            }
            int outValueColorId;
            int? colorId = null;
            if (HttpContext.Current.Request.QueryString["colorID"] != null && int.TryParse(HttpContext.Current.Request.QueryString["colorID"].ToString(), out outValueColorId))
            {
                colorId = outValueColorId;
            }
            // All resolved paging values and filters go to the data layer in one call, in this
            // argument order.
            var folder = new DataLayer.Folders().getFolder(id, pageSize, pageIndex, languageID, currencyID, customerID, foldersType, filterBatchProducts, sortBy, colorId);
            // A missing folder is logged with the request method, path, URL and status. The caller
            // then gets a 404 error response, not a null body.
            if (folder == null)
            {
                CommonUtils.Log4NetWriteErrorLog(HttpContext.Current.Request.HttpMethod, HttpContext.Current.Request.Path, HttpContext.Current.Request.Url.ToString(), "Folder not found.", HttpStatusCode.NotFound);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, "Folder not found."));
            }
            // The paging values actually used are copied onto the folder, so the response shows
            // the adjusted values, such as page 1 for a requested page 0.
            folder.PageIndex = pageIndex;
            folder.PageSize = pageSize;
            // The product list is put into ItemsCollection and ProductsPreview is set to null, so
            // the response carries the list only under ItemsCollection.
            folder.ItemsCollection = folder.ProductsPreview;
            folder.ProductsPreview = null;
            return folder;
        }
        #endregion

        #region POST
        public int? CreateFolder(Folder folder)
        {
            // Returns the nullable integer that createFolder gives for the posted folder.
            return new DataLayer.Folders().createFolder(folder);
        }
        #endregion

        #region PUT
        [HttpPut]
        [Route("api/{language_id}/folders/{folder_id}")]
        public bool PUT_Folder(int folder_id, Folder folder)
        {
            // The folder ID comes from the route and is passed to updateFolder along with the
            // body. The data layer's success flag is returned as is.
            return new DataLayer.Folders().updateFolder(folder, folder_id);
        }
        #endregion

        #region POST
        /// <summary>
        /// Adds products to the folder.
        /// </summary>
        [HttpPost]
        [Route("api/{language_id}/folders/{folder_id}")]
        public bool AddProductToFolder(int folder_id, List<ProductPreview> prodPrewList)
        {
            // The whole posted list goes to the data layer in one call. The result is that call's
            // success flag.
            return new DataLayer.Folders().updateFoldersProducts(folder_id,prodPrewList);
        }
        #endregion POST  

        #region DELETE
        [HttpDelete]
        [Route("api/{language_id}/folders/{folder_id}")]
        public string DeleteFolder(int folder_id)
        {
            // The data layer's string result is returned directly as the response body.
            return new DataLayer.Folders().deleteFolder(folder_id);
        }
        #endregion
    }
}
