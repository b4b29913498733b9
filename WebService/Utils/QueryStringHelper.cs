using System.Web;

namespace WebService.Utils
{
    /// <summary>
    /// Reads typed values from the request's query string.
    /// </summary>
    public static class QueryStringHelper
    {
        /// <summary>
        /// True when "deleted" is true (any case) or 1.
        /// </summary>
        public static bool GetIncludeDeleted(HttpContext context)
        {
            string value = GetString(context, "deleted");
            bool result;
            return value == "1" || (bool.TryParse(value, out result) && result);
        }

        /// <summary>
        /// The value as an int, or null when it is absent or not a whole number.
        /// </summary>
        public static int? GetInt(HttpContext context, string name)
        {
            int result;
            return int.TryParse(GetString(context, name), out result) ? result : (int?)null;
        }

        public static string GetString(HttpContext context, string name)
        {
            return context.Request.QueryString[name];
        }
    }
}
