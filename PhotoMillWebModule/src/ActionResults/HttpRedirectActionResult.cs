/*
 * Sends the client to TargetUrl. Response.Redirect sets the redirect status itself, in place of
 * the 200 given to the base.
 */
using System;
using System.Web;

namespace Priveria.PhotoMill.WebModule.ActionResults
{
    public sealed class HttpRedirectActionResult : ActionResult
    {
        public HttpRedirectActionResult(string targetUrl) :
            base(200)
        {
            this.TargetUrl = targetUrl;
        }

        public String TargetUrl { get; set; }

        protected override void DoOutput(HttpApplication application, HttpContext context, ref bool isHandled)
        {
            // This is set first so Output does not complete the request again, because Redirect
            // with true ends the response.
            isHandled = true;
            context.Response.Redirect(TargetUrl,true);
        }
    }
}
