/*
 * Sends an HTML file from disk with status 200. The file content follows an HTML comment that
 * names the requested path.
 */
using System;
using System.Web;
using System.IO;
using System.Web.Hosting;

namespace Priveria.PhotoMill.WebModule.ActionResults
{
    public sealed class HtmlFileActionResult : ActionResult
    {
        public HtmlFileActionResult(string filePath) :
            base(200)
        {
            this.FilePath = filePath;
        }

        public String FilePath { get; set; }

        protected override void DoOutput(HttpApplication application, HttpContext context, ref bool isHandled)
        {
            context.Response.Write("<!-- ApplicationController: Serving Path \"" + context.Request.FilePath + "\" -->\r\n");
            // FilePath must be a physical path, such as one from Server.MapPath. The comment
            // written just before stays ahead of the file content.
            context.Response.WriteFile(this.FilePath);
        }
    }
}
