using Models;
using System.Web;
using System.Web.Http;

namespace WebService.Controllers
{
    public class BaseController<T> : ApiController
    {
        public BasePagingClass<T> ApplyPaging(string dummy, int? pageIndex = null, int? pageSize = null)
        {
            int tmpPS, tmpPI;
            if (pageIndex == null || pageSize == null)
            {
                if (HttpContext.Current.Request.QueryString["pageSize"] != null && int.TryParse(HttpContext.Current.Request.QueryString["pageSize"].ToString(), out tmpPS))
                {
                    if (tmpPS <= 0)
                    {
                        tmpPS = 1;
                    }
                }
                else
                {
                    tmpPS = 20;
                }

                if (HttpContext.Current.Request.QueryString["pageIndex"] != null && int.TryParse(HttpContext.Current.Request.QueryString["pageIndex"].ToString(), out tmpPI))
                {
                    if (tmpPI <= 0)
                    {
                        tmpPI = 1;
                    }                    
                }
                else
                {
                    tmpPI = 1;
                }
            }
            else
            {
                tmpPS = (int)pageSize;
                tmpPI = (int)pageIndex;
            }

            return new BasePagingClass<T>()
            {
                PageSize = tmpPS,
                PageIndex = tmpPI
            };
        }
    }
}
