/*
 * Formats one log4net line per call. Request lines go out at a level the caller chooses, and error
 * lines always at Error. Each line starts with the method, path and URL, which makes the two kinds
 * easy to match up.
 */
using System.Net;
using System.Web.Http.ModelBinding;
using log4net;
using log4net.Core;
using Newtonsoft.Json;

namespace WebService.Utils
{
    /// <summary>
    /// Writes request and error lines to the log4net log configured in Web.config.
    /// </summary>
    public static class CommonUtils
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CommonUtils));

        public static void Log4NetWriteRequestLog(string httpMethod, string path, string url, ModelStateDictionary modelState, Level level)
        {
            // The whole ModelStateDictionary is serialised to JSON, so the log line holds every
            // key and error it contains.
            string errors = JsonConvert.SerializeObject(modelState);
            log.Logger.Log(typeof(CommonUtils), level, string.Format("{0} {1} ({2}): {3}", httpMethod, path, url, errors), null);
        }

        public static void Log4NetWriteErrorLog(string httpMethod, string path, string url, string message, HttpStatusCode statusCode)
        {
            // The status code is cast to int, so HttpStatusCode.NotFound is written as 404 rather
            // than as its name.
            log.Error(string.Format("{0} {1} ({2}): {3} {4}", httpMethod, path, url, (int)statusCode, message));
        }
    }
}
