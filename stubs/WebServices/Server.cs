// Stand-in for the web services the program talks to (music info, video site, playlist sync,
// update check). It is not the real services: one small HTTP server on 127.0.0.1 that answers
// from the data files under Data/ and from the request. Each service is one part, registered
// by its path prefix in the constructor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace WebServices
{
    /// <summary>
    /// The HTTP server that hands each request to the part registered for its path prefix.
    /// </summary>
    public class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        private readonly Dictionary<string, Action<HttpListenerContext>> _parts =
            new Dictionary<string, Action<HttpListenerContext>>();

        /// <summary>
        /// Folder of the data files the parts answer from.
        /// </summary>
        public static readonly string DataFolder =
            Path.Combine(Path.GetDirectoryName(new Uri(typeof(Server).Assembly.CodeBase).LocalPath), "Data");

        public string BaseUrl { get; private set; }

        public Server(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _parts["/files/"] = ServeFile;
            _parts["/musicinfo/"] = MusicInfoService.Handle;
            _parts["/update/"] = UpdateService.Handle;
            _parts["/sync/"] = new SyncService().Handle;
            _parts["/video/"] = VideoSiteService.Handle;
        }

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            using (var server = new Server(port))
            {
                server.Start();
                Console.WriteLine("Serving on " + server.BaseUrl + "; press Enter to stop.");
                Console.ReadLine();
            }
            return 0;
        }

        /// <summary>
        /// Starts a server on a free port of 127.0.0.1, as the tests do.
        /// </summary>
        public static Server StartOnFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new Server(port);
            server.Start();
            return server;
        }

        public void Start()
        {
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(o => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                var part = _parts.Where(p => path.StartsWith(p.Key, StringComparison.OrdinalIgnoreCase))
                                 .OrderByDescending(p => p.Key.Length)
                                 .Select(p => p.Value)
                                 .FirstOrDefault();
                if (part == null)
                    Status(context, 404);
                else
                    part(context);
            }
            catch (Exception e)
            {
                try
                {
                    Text(context, e.Message, "text/plain", 500);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Serves a file under Data/ at /files/&lt;relative path&gt;.
        /// </summary>
        private static void ServeFile(HttpListenerContext context)
        {
            string relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring("/files/".Length));
            string file = Path.GetFullPath(Path.Combine(DataFolder, relative));
            if (!file.StartsWith(DataFolder) || !File.Exists(file))
            {
                Status(context, 404);
                return;
            }
            Bytes(context, File.ReadAllBytes(file),
                  file.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "application/octet-stream");
        }

        #region Replies
        public static void Json(HttpListenerContext context, object value)
        {
            Text(context, JsonConvert.SerializeObject(value), "application/json");
        }

        public static void Text(HttpListenerContext context, string text, string contentType, int status = 200)
        {
            context.Response.StatusCode = status;
            Bytes(context, Encoding.UTF8.GetBytes(text), contentType + "; charset=utf-8");
        }

        public static void Bytes(HttpListenerContext context, byte[] data, string contentType)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.OutputStream.Close();
        }

        public static void Status(HttpListenerContext context, int status)
        {
            context.Response.StatusCode = status;
            context.Response.Close();
        }

        public static string ReadBody(HttpListenerContext context)
        {
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }
        #endregion

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
