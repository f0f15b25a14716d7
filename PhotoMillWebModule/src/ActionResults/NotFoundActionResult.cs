/*
 * Writes a fixed HTML page with status 404 saying the requested path is not valid.
 */
using System.Web;

namespace Priveria.PhotoMill.WebModule.ActionResults
{
    public sealed class NotFoundActionResult : ActionResult
    {
        public NotFoundActionResult() :
            base(404)
        {
        }

        protected override void DoOutput(HttpApplication application, HttpContext context, ref bool isHandled)
        {
            context.Response.Write("<html>\r\n");
            context.Response.Write("\t<head>\r\n");
            context.Response.Write("\t\t<title>Not Found</title>\r\n");
            context.Response.Write("\t</head>\r\n");
            context.Response.Write("\t<body>\r\n");
            context.Response.Write("<h1>Not Found</h1>");
            // The request's FilePath is inserted as it stands, so the message names the exact path
            // that matched no route.
            context.Response.Write("<p>Path \"" + context.Request.FilePath + "\" is not valid</p>");
            context.Response.Write("\t</body>\r\n");
            context.Response.Write("</html>\r\n");
        }
    }
}
