using System.Web.Http;

namespace RENBETIX
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // ValuesController: api/values and api/values/5.
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional }, new { id = @"\d*" });
            // The platform's controllers are called by action name: api/dept/get, api/order/getorder, …
            config.Routes.MapHttpRoute("ActionApi", "api/{controller}/{action}");
        }
    }
}
