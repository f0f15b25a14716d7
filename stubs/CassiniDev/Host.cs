// Part of the CassiniDev stand-in: lives in the application's domain and runs each request through
// System.Web's HttpRuntime, taking the request in and giving the response back as plain values.
using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace CassiniDev
{
    public class Host : MarshalByRefObject
    {
        [Serializable]
        public class Response
        {
            public int Status;
            public string ContentType;
            public byte[] Body;
        }

        public override object InitializeLifetimeService()
        {
            // The host lives as long as the server that calls it.
            return null;
        }

        public void Unload()
        {
            HttpRuntime.UnloadAppDomain();
        }

        public Response Process(string verb, string path, string query, string contentType, byte[] body)
        {
            string page = path.Substring(HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/').Length).TrimStart('/');
            var request = new WorkerRequest(path, page, query, verb, contentType, body);
            HttpRuntime.ProcessRequest(request);
            request.Completed.WaitOne();
            return new Response { Status = request.Status, ContentType = request.ContentType, Body = request.Output.ToArray() };
        }

        private class WorkerRequest : SimpleWorkerRequest
        {
            private readonly string _path;
            private readonly string _page;
            private readonly string _verb;
            private readonly string _requestContentType;
            private readonly byte[] _body;

            public readonly MemoryStream Output = new MemoryStream();
            public readonly ManualResetEvent Completed = new ManualResetEvent(false);
            public int Status;
            public string ContentType;

            public WorkerRequest(string path, string page, string query, string verb, string contentType, byte[] body)
                : base(page, query, TextWriter.Null)
            {
                _path = path;
                _page = page;
                _verb = verb;
                _requestContentType = contentType;
                _body = body;
                Status = 200;
            }

            // SimpleWorkerRequest would take all after the page's first '/' as path info: the whole
            // path is the file path here, as the module's routes expect.
            public override string GetUriPath()
            {
                return _path;
            }

            public override string GetFilePath()
            {
                return _path;
            }

            public override string GetPathInfo()
            {
                return "";
            }

            public override string GetFilePathTranslated()
            {
                return Path.Combine(GetAppPathTranslated(), _page.Replace('/', Path.DirectorySeparatorChar));
            }

            public override string GetHttpVerbName()
            {
                return _verb;
            }

            public override string GetKnownRequestHeader(int index)
            {
                if (index == HeaderContentType)
                    return _requestContentType;
                if (index == HeaderContentLength)
                    return _body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return _body;
            }

            public override bool IsEntireEntityBodyIsPreloaded()
            {
                return true;
            }

            public override void SendStatus(int statusCode, string statusDescription)
            {
                Status = statusCode;
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                if (index == HeaderContentType)
                    ContentType = value;
            }

            /// <summary>
            /// Only Content-Type is kept from the response headers, so others such as Location or
            /// Set-Cookie never reach the client, unlike CassiniDev, which sends every response
            /// header on.
            /// </summary>
            public override void SendUnknownResponseHeader(string name, string value)
            {
                if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    ContentType = value;
            }

            /// <summary>
            /// The whole response is buffered in memory and handed back only after EndOfRequest,
            /// unlike CassiniDev, whose requests write each flush to the connection as it comes.
            /// </summary>
            public override void SendResponseFromMemory(byte[] data, int length)
            {
                Output.Write(data, 0, length);
            }

            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                using (var file = File.OpenRead(filename))
                    SendResponseFromStream(file, offset, length);
            }

            public override void SendResponseFromFile(IntPtr handle, long offset, long length)
            {
                using (var file = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read))
                    SendResponseFromStream(file, offset, length);
            }

            public override void EndOfRequest()
            {
                Completed.Set();
            }

            private void SendResponseFromStream(Stream file, long offset, long length)
            {
                file.Seek(offset, SeekOrigin.Begin);
                var data = new byte[length < 0 ? file.Length - offset : length];
                int read = 0;
                while (read < data.Length)
                    read += file.Read(data, read, data.Length - read);
                Output.Write(data, 0, data.Length);
            }
        }
    }
}
