/*
 * Adds HandleErrorAttribute to the global MVC filters, so its exception handling applies to every
 * action.
 */
using System.Web;
using System.Web.Mvc;

namespace RENBETIX
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
