/*
 * Defines the signature that each route map entry implements. routeName receives the matched
 * request path.
 */
using Priveria.PhotoMill.WebModule.ActionResults;
using System.Web;

namespace Priveria.PhotoMill.WebModule
{
    public delegate ActionResult RouteHandler(string routeName, HttpApplication application, HttpContext context);
}
