using System.IO;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;

// The configuration swap below is process-wide, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// Sets up a controller as a request to the given URL would: HttpContext.Current with the
    /// query string, the request message and the route values.
    /// </summary>
    public static class Request
    {
        // Creating an HttpContext makes Mono's System.Web swap in its web configuration system,
        // which fails outside a web host; the client one (App.config) is put back after it.
        static readonly System.Reflection.MethodInfo change = typeof(System.Configuration.ConfigurationManager).GetMethod("ChangeConfigurationSystem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        static readonly object original = typeof(System.Configuration.ConfigurationManager).GetProperty("ConfigurationSystem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

        public static T For<T>(string url, object routeValues = null, string method = "GET") where T : ApiController, new()
        {
            var uri = new System.Uri("http://127.0.0.1:8080/" + url.TrimStart('/'));
            HttpContext.Current = new HttpContext(new HttpRequest("", uri.GetLeftPart(System.UriPartial.Path), uri.Query.TrimStart('?')), new HttpResponse(new StringWriter()));
            change.Invoke(null, new[] { original });
            var values = new HttpRouteValueDictionary(routeValues ?? new { });
            if (!values.ContainsKey("language_id")) values["language_id"] = "en";
            var config = new HttpConfiguration();
            var controller = new T
            {
                Configuration = config,
                Request = new HttpRequestMessage(new HttpMethod(method), uri)
            };
            controller.Request.Properties[System.Web.Http.Hosting.HttpPropertyKeys.HttpConfigurationKey] = config;
            controller.ControllerContext.RouteData = new HttpRouteData(new HttpRoute(), values);
            return controller;
        }
    }
}
