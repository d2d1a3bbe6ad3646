/*
 * Serves the MVC Index action by rendering its default view.
 */
using System.Web.Mvc;

namespace RENBETIX.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
