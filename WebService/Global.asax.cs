/*
 * At start-up, log4net is configured first, then Web API routes are registered: attribute routes
 * before the conventional "api/{language_id}/{controller}/{id}" template, so attribute routes are
 * added to the route table ahead of it.
 */
using System.Web;
using System.Web.Http;

namespace WebService
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            log4net.Config.XmlConfigurator.Configure();
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }

    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
            // The actions without a route attribute (GetCategories, CreateCategory, CreateFolder).
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{language_id}/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional });
        }
    }
}
