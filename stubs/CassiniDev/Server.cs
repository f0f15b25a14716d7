// Stand-in for the CassiniDev web server, which no package registry serves: it serves a folder as an
// ASP.NET application in the program's own process, with the .NET Framework alone. System.Web's
// ApplicationHost runs the folder as an application (its web.config loads the web module from bin/,
// and its static files are served too), and HttpListener takes the connections on every address.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Hosting;

namespace CassiniDev
{
    public class Server : IDisposable
    {
        private readonly int _port;
        private readonly string _virtualPath;
        private readonly string _physicalPath;
        private HttpListener _listener;
        private Host _host;

        public Server(int port, string virtualPath, string physicalPath, IPAddress ipAddress, string hostName, bool requireAuthentication, bool disableDirectoryListing)
        {
            _port = port;
            _virtualPath = virtualPath;
            _physicalPath = physicalPath;
        }

        public void Start()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://+:" + _port + _virtualPath.TrimEnd('/') + "/");
            _listener.Start();

            // The application's domain loads the host type from the folder's bin/.
            string assembly = typeof(Host).Assembly.Location;
            Directory.CreateDirectory(Path.Combine(_physicalPath, "bin"));
            File.Copy(assembly, Path.Combine(_physicalPath, "bin", Path.GetFileName(assembly)), true);
            _host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), _virtualPath, _physicalPath);

            new Thread(Listen) { IsBackground = true }.Start(_listener);
        }

        public void Dispose()
        {
            if (_listener == null)
                return;

            _listener.Close();
            _listener = null;
            if (_host != null)
                _host.Unload();
        }

        private void Listen(object listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = ((HttpListener)listener).GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed by Dispose.
                    return;
                }
                ThreadPool.QueueUserWorkItem(Serve, context);
            }
        }

        private void Serve(object state)
        {
            var context = (HttpListenerContext)state;
            try
            {
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);

                Host.Response response = _host.Process(context.Request.HttpMethod, Uri.UnescapeDataString(context.Request.Url.AbsolutePath),
                    context.Request.Url.Query.TrimStart('?'), context.Request.ContentType, body.ToArray());

                context.Response.StatusCode = response.Status;
                context.Response.ContentType = response.ContentType;
                context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The visitor went away, or Dispose stopped the server, during the request: a
                // worker thread's exception would end the program.
                context.Response.Abort();
            }
        }
    }
}
