/*
 * Base for responses that route handlers return. Output sets the HTTP status from the constructor
 * and lets the subclass write through DoOutput. It then completes the request unless the subclass
 * set isHandled.
 */
using System;
using System.Web;

namespace Priveria.PhotoMill.WebModule.ActionResults
{
    public abstract class ActionResult
    {
        protected ActionResult(int statusCode)
        {
            this.ResponseStatusCode = statusCode;
        }

        public Int32 ResponseStatusCode { get; private set; }

        public void Output(HttpApplication application, HttpContext context)
        {
            context.Response.StatusCode = this.ResponseStatusCode;
            Boolean isHandled = false;
            this.DoOutput(application, context, ref isHandled);
            // Completing the request skips the remaining pipeline events, so nothing else writes
            // to this response.
            if (!isHandled)
                context.ApplicationInstance.CompleteRequest();
        }

        protected abstract void DoOutput(HttpApplication application, HttpContext context, ref Boolean isHandled);
    }
}
