/*
 * Routes requests by exact path. On each BeginRequest it looks up the request's FilePath in a map
 * built in the constructor and, on a match, calls the handler and writes the ActionResult it
 * returns. Requests with unmatched paths go on through the normal pipeline untouched. The handlers
 * serve the index page, a debug page and a placeholder order form. A JSON endpoint forwards posted
 * form fields to the remote client's AddOrder.
 */
using Priveria.PhotoMill.WebModule.ActionResults;
using System;
using System.IO;
using System.Web;
using System.Collections.Generic;
using Priveria.PhotoMill.Communication;
using System.Reflection;
using Priveria.Extensions.System;
using Priveria.PhotoMill.Communication.Model;

namespace Priveria.PhotoMill.WebModule
{
    public class ApplicationController : IHttpModule
    {
        /// <summary>
        /// Keys use the dictionary's default comparer, so matching is case-sensitive and exact. For
        /// example, "/Debug" and "/debug/" find no handler.
        /// </summary>
        private Dictionary<string,RouteHandler> _routeMap;

        public ApplicationController()
        {
            this._routeMap = new Dictionary<string, RouteHandler>();
            // Add throws on a duplicate key, so each path may appear only once. The map is filled
            // only here and read by TryRoute.
            this._routeMap.Add("/",DoRouteDefaultDocument);
            this._routeMap.Add("/debug", DoRouteDebug);
            this._routeMap.Add("/api/v1/order/add.json", DoRouteAddOrder);
            this._routeMap.Add("/forms/v1/order/add.htm", DoRouteAddOrderForm);
        }

        public string ModuleName
        {
            get
            {
                return "ApplicationController";
            }
        }

        public void Init(HttpApplication application)
        {
            // Only BeginRequest is hooked, so routing happens at the start of each request, before
            // any later pipeline event.
            application.BeginRequest += new EventHandler(Application_OnBeginRequest);
        }

        public void Dispose()
        {
            
        }

        void Application_OnPreSendRequestContent(object sender, EventArgs eventArgs)
        {
            HttpApplication application = (HttpApplication)sender;
            HttpContext context = application.Context;
            string path = context.Request.FilePath;
            if (path.StartsWith("/download", StringComparison.OrdinalIgnoreCase))
            {
            }
        }
        
        void Application_OnBeginRequest(Object source, EventArgs e)
        {
            HttpApplication application = (HttpApplication)source;
            HttpContext context = application.Context;
            // The bool from TryRoute is ignored. An unmatched path falls through to whatever else
            // the pipeline serves.
            TryRoute(application, context);
        }

        protected Boolean TryRoute(HttpApplication application, HttpContext context)
        {
            string path = context.Request.FilePath;
            RouteHandler handler;
            if (!this._routeMap.TryGetValue(path, out handler))
                return false;
            // Output sets the status and writes the body. Unless the result handles the response
            // itself, it also completes the request.
            ActionResult actionResult = handler(path, application, context);
            actionResult.Output(application, context);
            return true;
        }

        private ActionResult DoRouteDefaultDocument(string routeName, HttpApplication application, HttpContext context)
        {
            // MapPath resolves the file from the application root. If the file is absent, the
            // route answers 404 instead of calling WriteFile.
            string path = context.Server.MapPath("/index.htm");
            if (!File.Exists(path))
               return new NotFoundActionResult();
            return new HtmlFileActionResult(path);
        }

        private ActionResult DoRouteAddOrderForm(string routeName, HttpApplication application, HttpContext context)
        {
            HtmlActionResult result = new HtmlActionResult();
            result.Body.Append("<h1>Here is an Order Form</h1>");
            return result;
        }

        private ActionResult DoRouteAddOrder(string routeName, HttpApplication application, HttpContext context)
        {
            // Form fields missing from the post come through as null. No check is made here, and
            // the details go to AddOrder as posted.
            OrderDetails inDetails = new OrderDetails()
            {
                CustomerEmail = context.Request.Form["email"],
                CustomerEmailConfirmation = context.Request.Form["emailConfirmation"],
                CustomerNameFirst = context.Request.Form["nameFirst"],
                CustomerNameLast = context.Request.Form["nameLast"],
                CustomerPhone = context.Request.Form["phone"]
            };

            OrderDetails outDetails;
            RemoteOperationResult operationResult;
            using (PhotoMillRemoteClient client = new PhotoMillRemoteClient())
            {
                // The client is disposed as soon as AddOrder returns. outDetails is read only
                // after the call reports success.
                operationResult = client.AddOrder(inDetails, out outDetails);
            }
            if (!operationResult.IsSuccess)
                return new JsonActionResult(null, operationResult);
            // On success the order number is formatted into MessageTexts.OrderAddSuccess and is
            // also passed as the message's only argument.
            return new JsonActionResult(outDetails, new RemoteOperationResult(RemoteOperationResultCode.Success, MessageIds.OrderAddSuccess, "", string.Format(MessageTexts.OrderAddSuccess, outDetails.OrderNumber), new[] { outDetails.OrderNumber }));
        }

        private ActionResult DoRouteDebug(string routeName, HttpApplication application, HttpContext context)
        {
            HtmlActionResult result = new HtmlActionResult();
            result.Body.Append("<h1>PhotoMill Web Gallery: Debug Information</h1><hr style=\"border:solid red 1px;\">");

            result.Body.Append(string.Format("<p><b>Module Location:</b> {0}</p>", Assembly.GetExecutingAssembly().Location));

            // GetEntryAssembly can return null, as it does under ASP.NET hosting, so the page
            // prints NULL in that case.
            Assembly asm = Assembly.GetEntryAssembly();
            result.Body.Append(string.Format("<p><b>Entry Location:</b> {0}</p>", asm != null ? asm.Location : "NULL"));

            PhotoMillRemoteClient photoMill = new PhotoMillRemoteClient();
            
            String debugInfo;
            RemoteOperationResult debugInfoResult = photoMill.GetDebugInfo(out debugInfo);
            // Each remote call is checked separately. A failed debug-info call still lets the text
            // send run, and the page still renders with red error lines.
            if (debugInfoResult.IsSuccess)
            {
                result.Body.Append(string.Format("<p>Debug Info: {0}</p>", debugInfo));
            }
            else
            {
                result.Body.Append(string.Format("<p style=\"color:red;\">Error Getting Debug Info: \"{0}\"</p>", debugInfoResult.MessagesText));
            }

            RemoteOperationResult sendTextResult = photoMill.SendText("Debug Page has been Requested!");
            if (!sendTextResult.IsSuccess)
            {
                result.Body.Append(
                    string.Format("<p style=\"color:red;\">Error Sending Text to PhotoMill: \"{0}\"</p>", 
                    sendTextResult.MessagesText));
            }
            // The client is disposed only after both remote calls, because they share it.
            photoMill.Dispose();

            result.Body.Append("<p>Application Domains:</p>");
            var domains = AppExtensions.LoadedDomains;
            // Each domain from AppExtensions.LoadedDomains is listed with its Id and base
            // directory.
            foreach (AppDomain domain in domains)
                result.Body.Append(string.Format("<p>Domain: {0} [Base Dir={1}]</p>", domain.Id, domain.BaseDirectory));
            
            return result;
        }
    }
}
