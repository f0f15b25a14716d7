/*
 * Writes a fixed HTML page skeleton with status 200. A route handler fills its title, head extras
 * and body before Output runs.
 */
using System;
using System.Text;
using System.Web;

namespace Priveria.PhotoMill.WebModule.ActionResults
{
    public sealed class HtmlActionResult : ActionResult
    {
        StringBuilder _body;
        StringBuilder _head;

        public HtmlActionResult() :
            base(200)
        {
        }

        public String Title { get; set; }

        public StringBuilder Head
        {
            // Head and Body are created on first access, so callers can append to them without
            // setting them up. If a handler never touches one, DoOutput writes it as an empty
            // string.
            get { return this._head ?? (this._head = new StringBuilder()); }
        }

        public StringBuilder Body
        {
            get { return this._body ?? (this._body = new StringBuilder()); }
        }

        protected override void DoOutput(HttpApplication application, HttpContext context, ref bool isHandled)
        {
            context.Response.Write("<html>\r\n");
            context.Response.Write("\t<head>\r\n");
            context.Response.Write("\t\t<title>");
            context.Response.Write(this.Title);
            context.Response.Write("</title>\r\n");
            context.Response.Write(this.Head.ToString());
            context.Response.Write("\t</head>\r\n");
            context.Response.Write("\t<body>\r\n");
            // Body text follows the opening body tag without indentation. The line break added
            // after it makes the closing tags start on a new line.
            context.Response.Write(this.Body.ToString());
            context.Response.Write("\r\n");
            context.Response.Write("\t</body>\r\n");
            context.Response.Write("</html>\r\n");
        }
    }
}
