/*
 * Holds part of the categories controller. It reads a voucher API address and token credentials
 * from the application settings, and has static helpers for value lookups.
 */
using System.Configuration;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using DataLayer;
using Models;
using WebService.Utils;
using System.Web.UI;
using System.Net.Http.Headers;

namespace WebService.Controllers
{
    public partial class CategoriesController : BaseController<Category>
    {
        /// <summary>
        /// These fields are set from configuration each time a controller instance is built. Each
        /// key must be present, because ToString is called on the value read.
        /// </summary>
        private string VoucherApiUrl = ConfigurationManager.AppSettings["VocuherApiUrl"].ToString();
        private string TokenUserName = ConfigurationManager.AppSettings["TokenUserName"].ToString();
        private string TokenPassword = ConfigurationManager.AppSettings["TokenPassword"].ToString();

        /// <summary>
        /// Gets IDs for specific variables.
        /// </summary>
        /// <param name="Name">Name of data to fetch.</param>
        private static int GetIdforValues(string Name, string Key, int CustomerId)
        {
            // Creates a new Products instance on every call and returns its ID unchanged.
            return new Products().GetIdforValues(Name, Key, CustomerId);
        }
        private static string GetCodeforValues(string Name, string Key)
        {
            return "IN";
        }
    }
}
