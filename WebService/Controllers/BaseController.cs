/*
 * Works out which page of results a controller should return. If both pageIndex and pageSize are
 * passed in, they are used as given. Otherwise both values come from the current request's query
 * string, and missing or bad values get defaults. The result is returned as a new BasePagingClass.
 */
using Models;
using System.Web;
using System.Web.Http;

namespace WebService.Controllers
{
    public class BaseController<T> : ApiController
    {
        public BasePagingClass<T> ApplyPaging(string dummy, int? pageIndex = null, int? pageSize = null)
        {
            int resolvedPageSize, resolvedPageIndex;
            // If either argument is null, both values are read from the query string and any
            // argument that was passed is ignored.
            if (pageIndex == null || pageSize == null)
            {
                if (HttpContext.Current.Request.QueryString["pageSize"] != null && int.TryParse(HttpContext.Current.Request.QueryString["pageSize"].ToString(), out resolvedPageSize))
                {
                    // A page size of zero or less becomes 1 (pageSize=-5 gives 1). A missing or
                    // non-numeric value falls back to 20.
                    if (resolvedPageSize <= 0)
                    {
                        resolvedPageSize = 1;
                    }
                }
                else
                {
                    resolvedPageSize = 20;
                }

                if (HttpContext.Current.Request.QueryString["pageIndex"] != null && int.TryParse(HttpContext.Current.Request.QueryString["pageIndex"].ToString(), out resolvedPageIndex))
                {
                    // The page index uses the same rule, with 1 as both the floor and the default,
                    // so pageIndex=0 or pageIndex=abc both give page 1.
                    if (resolvedPageIndex <= 0)
                    {
                        resolvedPageIndex = 1;
                    }                    
                }
                else
                {
                    resolvedPageIndex = 1;
                }
            }
            else
            {
                // Explicit arguments skip the floor checks above, so a zero or negative value is
                // passed on unchanged.
                resolvedPageSize = (int)pageSize;
                resolvedPageIndex = (int)pageIndex;
            }

            return new BasePagingClass<T>()
            {
                PageSize = resolvedPageSize,
                PageIndex = resolvedPageIndex
            };
        }
    }
}
