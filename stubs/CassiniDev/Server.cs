// Stand-in for the CassiniDev web server, which no package registry serves: it hands the folder to
// the host that the README starts for the web module (serve-gallery.sh, copied beside this
// assembly) and stops that host again on Dispose.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace CassiniDev
{
    public class Server : IDisposable
    {
        private readonly int _port;
        private readonly string _physicalPath;

        public Server(int port, string virtualPath, string physicalPath, IPAddress ipAddress, string hostName, bool requireAuthentication, bool disableDirectoryListing)
        {
            _port = port;
            _physicalPath = physicalPath;
        }

        public void Start()
        {
            RunHostScript("start", _physicalPath, _port.ToString());
        }

        public void Dispose()
        {
            RunHostScript("stop");
        }

        private static void RunHostScript(params string[] arguments)
        {
            string script = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "serve-gallery.sh");
            using (var process = Process.Start(new ProcessStartInfo("bash", "\"" + script + "\" " + string.Join(" ", Array.ConvertAll(arguments, argument => "\"" + argument + "\""))) { UseShellExecute = false }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("The gallery host did not " + arguments[0] + ".");
            }
        }
    }
}
